/*
 * Wraps the Act Framework activity services for three jobs: reading activities and their fields,
 * creating activities linked to contacts, companies, groups or opportunities, and scheduling or
 * deleting activities that come from a named activity series. Nearly every call goes through the
 * ActFramework copied from the ActLibrary in the constructor, so that library's framework must be
 * set before an instance is built. Read methods turn their arguments into filter-criteria arrays
 * and pass them to the Framework's list queries. Most scheduling methods fill an ActivityTemplate
 * and call Update to save it, while series methods rewrite a named series template's items and
 * schedule it from an anchor date.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Act.Shared;
using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.Contacts;
using Act.Framework.Users;
using Act.Framework.Opportunities;
using Act.Framework.Companies;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.ActivitySeries;
using Act.Framework.ActivityAccessors;

namespace IxviVex
{

    /// <summary>
    /// Class for communicating with ACT's Activity database
    /// </summary>
    public class Activities
    {
        /// <summary>
        /// The owning library. Most methods use the copied actfwk, but the duplicate-check, company
        /// and opportunity overloads read ac.actfwk again at call time.
        /// </summary>
        private ActLibrary ac;
        /// <summary>
        /// Copied once in the constructor, so a framework later swapped on the library is not seen
        /// through this field.
        /// </summary>
        private ActFramework actfwk;

        /// <summary>
        /// If ac.actfwk is null at this point, every later call through actfwk throws a
        /// NullReferenceException.
        /// </summary>
        public Activities(ActLibrary actLibrary)
        {
            ac = actLibrary;
            actfwk = ac.actfwk;
        }

        #region === TO RETRIEVE ACTIVITIES ===

        /// <summary>
        /// Returns the ActivityType with the given identifier.
        /// NOTE: Returns null if the given identifier is not recognized.
        /// Use the GetActivityType(StandardActivityType...) to access a standard
        /// Activity whose ID you cannot count on.
        /// </summary>
        /// <param name="activityTypeName"></param>
        /// <returns></returns>
        public ActivityType GetActivityType(string activityTypeName)
        {
            // First try to get it by name using the Framework…
            try
            {
                // Any exception from the name lookup is swallowed, so a failed lookup falls
                // through to the scan below instead of reaching the caller.
                ActivityType tp = actfwk.Activities.GetActivityType(activityTypeName);
                if(tp != null)
                    return tp;
            }
            catch { }
            
            // ...if that fails, then try to match a name from all ActivityTypes
            ActivityType[] types = actfwk.Activities.GetActivityTypes(true);
            // The scan keeps the first type whose Name equals the argument exactly, case included;
            // the true passed to GetActivityTypes goes to the Framework as is.
            foreach (ActivityType tp in types)
                if (tp.Name == activityTypeName)
                    return tp;
            
            // Reached only when neither the lookup nor the scan found a type.
            return null;
        }
        /// <summary>
        /// There is no fallback scan and no catch here, so any Framework exception reaches the
        /// caller.
        /// </summary>
        public ActivityType GetActivityType(StandardActivityType standardActivityType)
        {
            return actfwk.Activities.GetActivityType(standardActivityType);
        }

        /// <summary>
        /// A new list is built on each call, so callers may change it freely. Only names with a
        /// case in GetField_String produce a value there; Create Date, Edit Date and Scheduled With
        /// Email fall to its empty default, while Location has a case there but is not listed.
        /// </summary>
        public List<string> GetActivityFieldnames() 
        {
            return new List<string>()
            {
                "Activity Type",
                "Create Date",
                "Details",
                "Duration",
                "Edit Date",
                "End Date",
                "End Time",
                "Priority",
                "Regarding", 
                "Scheduled By",
                "Scheduled For",
                "Scheduled With",
                "Scheduled With Company",
                "Scheduled With Email",
                "Scheduled With Phone",
                "Start Date",
                "Start Time",
                "Time And Duration String", 
                "Time String",
                "Timezone",
                "Timezone Fullname",
                "UTC Offset",
            };
        }

        /// <summary>
        /// Returns a value for the named Activity field.
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="fieldName"></param>
        /// <param name="myTimezone"></param>
        /// <returns></returns>
        public String GetField_String(IActivity activity, string fieldName, TimeZoneInfo myTimezone = null)
        {
            // Returned unchanged for any field name without a case below; matching is exact and
            // case-sensitive.
            String output = string.Empty;

            switch (fieldName)
            {
                // Details are passed through Converters.ToPlainText rather than returned as
                // stored.
                case "Details": output = Converters.ToPlainText(activity.Details); break;
                case "Duration": output = activity.Duration; break;
                // The date and time cases move the occurrence time into myTimezone with
                // Converters.ChangeTimezone, then format it with the current culture's short date
                // or short time pattern.
                case "End Date": output = Converters.ChangeTimezone(activity.OccurEndTime, myTimezone).ToShortDateString(); break;
                case "End Time": output = Converters.ChangeTimezone(activity.OccurEndTime, myTimezone).ToShortTimeString(); break;
                case "Location": output = activity.Location; break;
                // This reads Priority.Name, so it needs a priority object on the activity.
                case "Priority": output = activity.Priority.Name; break;
                case "Regarding": output = activity.Regarding; break;
                case "Scheduled By": output = activity.ScheduledBy; break;
                case "Scheduled For": output = activity.ScheduledFor; break;
                case "Scheduled With": output = activity.ScheduledWith; break;
                case "Scheduled With Company": output = activity.ScheduledWithCompany; break;
                case "Scheduled With Phone": output = activity.ScheduledWithPhone; break;
                case "Start Date": output = Converters.ChangeTimezone(activity.OccurTime, myTimezone).ToShortDateString(); break;
                case "Start Time": output = Converters.ChangeTimezone(activity.OccurTime, myTimezone).ToShortTimeString(); break;
                // Both capitalisations are accepted; the list from GetActivityFieldnames uses the
                // second.
                case "Time and Duration String": case "Time And Duration String": output = activity.TimeAndDurationString; break;
                // "Type" is an alias for the listed "Activity Type" name.
                case "Type": case "Activity Type": output = activity.Type.Name; break;

                // This case and the two Timezone cases call members of myTimezone directly, so
                // they need a non-null zone even though the parameter is optional.
                case "UTC Offset":
                {
                    // The offset is taken at the activity's own start time, so daylight saving at
                    // that date is reflected. For example, +10 h gives "(UTC+10)", 5.5 h gives
                    // "(UTC+5.5)", -5 h gives "(UTC-5)" because the minus comes from the number,
                    // and 0 gives "(UTC0)".
                    TimeSpan offset = myTimezone.GetUtcOffset(activity.OccurTime);
                    output = string.Format("(UTC{0}{1})", offset.TotalHours > 0 ? "+" : "", offset.TotalHours);
                    break;
                }

                case "Timezone":
                {
                    // Daylight saving at the activity's start time picks the daylight name over
                    // the standard one, and Converters.ToInitials then shortens the chosen name.
                    if (myTimezone.IsDaylightSavingTime(activity.OccurTime))
                    { output = Converters.ToInitials(myTimezone.DaylightName); }
                    else { output = Converters.ToInitials(myTimezone.StandardName); }
                    break;
                }
                // The same daylight-or-standard choice as above, with the name returned in full.
                case "Timezone Fullname":
                {
                    if (myTimezone.IsDaylightSavingTime(activity.OccurTime))
                    { output = myTimezone.DaylightName; }
                    else { output = myTimezone.StandardName; }
                    break;
                }
            }

            return output;
        }

        /// <summary>
        /// Retrieves activities scheduled between the starting and ending dates. If the starting date is left blank, 
        /// then the current date is used, if the ending date is blank, the farthest date is used.
        /// If ActivityType is null, all activity types will be displayed, otherwise only the given type is displayed.
        /// </summary>
        /// <param name="scheduledFrom"></param>
        /// <param name="scheduledTo"></param>
        /// <param name="activityTypes"></param>
        /// <returns></returns>
        public ActivityList GetActivities(DateTime? scheduledFrom, DateTime? scheduledTo, List<ActivityType> activityTypes)
        {
            // convert ActivityTypes to their Id's
            List<int> actTypeIds = new List<int>();
            // A null or empty type list leaves actTypeIds empty, which means no type filter is
            // added below.
            if (activityTypes != null)
                if (activityTypes.Count > 0)
                    foreach (ActivityType at in activityTypes)
                        actTypeIds.Add(at.ActivityTypeId);

            // if no starting date - return everything from now on
            if (scheduledFrom == null)
            {
                // With no start date, the query runs from the current moment to scheduledTo, or to
                // the largest SQL smalldatetime when there is no end date.
                IActivityFilterCriteria[] filters = (actTypeIds.Count > 0) ?
                    new IActivityFilterCriteria[] { new ActivityInFilterCriteria(new ActivityFieldDescriptor(ActivityField.ActivityTypeId), actTypeIds.ToArray()) } :
                    new IActivityFilterCriteria[] { };

                // Results come back sorted ascending by StartTime, and are filtered by type only
                // when types were given.
                return actfwk.Activities.GetActivityList(new ActivitySortCriteria(new ActivityFieldDescriptor(ActivityField.StartTime), ListSortDirection.Ascending), filters, DateTime.Now, scheduledTo ?? actfwk.Activities.MAX_SMALL_DATE_TIME);
            }
            // if no ending date...
            else
            {
                // A missing end date becomes the Framework's MAX_SMALL_DATE_TIME, so the date
                // filter below stays open-ended.
                if (scheduledTo == null)
                    scheduledTo = actfwk.Activities.MAX_SMALL_DATE_TIME;

                // Here the scheduledFrom..scheduledTo bounds are applied as a StartTime date
                // filter, with the type filter added first when types were given.
                IActivityFilterCriteria[] filters = (actTypeIds.Count > 0) ?
                    new IActivityFilterCriteria[] {
                     new ActivityInFilterCriteria(new ActivityFieldDescriptor(ActivityField.ActivityTypeId), actTypeIds.ToArray()),
                     new ActivityDateFilterCriteria(new ActivityFieldDescriptor(ActivityField.StartTime), (DateTime)scheduledFrom, (DateTime)scheduledTo)
                    } :
                    new IActivityFilterCriteria[] {
                     new ActivityDateFilterCriteria(new ActivityFieldDescriptor(ActivityField.StartTime), (DateTime)scheduledFrom, (DateTime)scheduledTo)
                    };

                // The range passed to the list call runs from scheduledFrom to MAX_SMALL_DATE_TIME
                // rather than to scheduledTo. The upper bound is enforced by the StartTime filter
                // above.
                return actfwk.Activities.GetActivityList(new ActivitySortCriteria(new ActivityFieldDescriptor(ActivityField.StartTime), ListSortDirection.Ascending),
                    filters, (DateTime)scheduledFrom, actfwk.Activities.MAX_SMALL_DATE_TIME);
            }
        }

        /// <summary>
        /// Returns an array of activities that end in the specified date range.
        /// </summary>
        /// <param name="endDateStart"></param>
        /// <param name="endDateEnd"></param>
        /// <param name="activityTypes"></param>
        /// <param name="activityAccessors"></param>
        /// <returns></returns>
        public Activity[] GetActivitiesEnding(DateTime endDateStart, DateTime endDateEnd, List<ActivityType> activityTypes, ActivityAccessor[] activityAccessors)
        {
            // convert ActivityTypes to their Id's
            List<int> actTypeIds = new List<int>();
            // As in GetActivities, a null or empty type list adds no type filter.
            if (activityTypes != null)
                if (activityTypes.Count > 0)
                    foreach (ActivityType at in activityTypes)
                        actTypeIds.Add(at.ActivityTypeId);

            // The EndTime filter keeps the exact bounds given, so the whole-day calendar window
            // below only makes sure the query range covers them.
            IActivityFilterCriteria[] filters = (actTypeIds.Count > 0) ?
                new IActivityFilterCriteria[] {
                        new ActivityInFilterCriteria(new ActivityFieldDescriptor(ActivityField.ActivityTypeId), actTypeIds.ToArray()),
                        new ActivityDateFilterCriteria(new ActivityFieldDescriptor(ActivityField.EndTime), endDateStart, endDateEnd)
                    } :
                    new IActivityFilterCriteria[] {
                        new ActivityDateFilterCriteria(new ActivityFieldDescriptor(ActivityField.EndTime), endDateStart, endDateEnd)
                    };

            // The calendar window runs from the start of endDateStart's day to the end of
            // endDateEnd's day. For example, a range from 3 May 14:00 to 10 May gives a window of
            // 3 May 00:00 to 11 May 00:00. The third argument, false, is passed as is to the Framework.
            return actfwk.Activities.GetActivitiesForCalendar(
                filters,
                activityAccessors,
                false, 
                endDateStart.Date, endDateEnd.Date.AddHours(24));
        }

        /// <summary>
        /// Retrieves the activity referred by a given history. This will return null if there is no current activity associated with the history.
        /// </summary>
        /// <param name="history">History item to search for</param>
        public Activity GetActivity(History history)
        {
            // Guid.Empty means the history records no cleared activity, and null is returned
            // without a query.
            if (history.ActivityClearedId != Guid.Empty)
            {
                // first, the newly completed activity is found
                Guid[] guids = { history.ActivityClearedId };
                // The lookup is by activity id, and only the first instance in the returned list
                // is handed back.
                ActivityList list = actfwk.Activities.GetActivityInstancesByActivityId(guids);
                if (list != null && list.Count > 0)
                    return list[0];
                return null;
            }
            else
                return null;
        }
        /// <summary>
        /// Null is returned both when the Framework returns no list and when the list is empty.
        /// </summary>
        public Contact GetFirstAcivityContact(IActivity a)
        {
            ContactList cl = actfwk.Activities.ActivityContactsAsContactList(a);
            if (cl != null && cl.Count > 0)
                return cl[0];
            else return null;
        }
        /// <summary>
        /// The Framework's list is returned as is, so callers must handle null themselves.
        /// </summary>
        public ContactList GetAcivityContact(IActivity a)
        {
            return actfwk.Activities.ActivityContactsAsContactList(a);
        }

        /// <summary>
        /// Returns all Contact names for an Activity (first and last names, separated by "; ")
        /// </summary>
        /// <param name="activity"></param>
        /// <returns></returns>
        public string GetContactNames(IActivity activity)
        {
            // Within the loop below, the variable ac hides the ac field.
            StringBuilder names = new StringBuilder();

            // Names are joined in the order of ActivityContacts, with "; " placed only between
            // entries. For example, two contacts give "A B; C D", and no contacts give an empty
            // string.
            foreach (ActivityContact ac in activity.ActivityContacts)
            {
                if (names.Length > 0)
                    names.Append("; ");
                
                // A contact with an empty first name still gets the separating space, so the entry
                // starts with a blank.
                names.Append(ac.FirstName + " " + ac.LastName);
            }

            return names.ToString();
        }
        #endregion === TO RETRIEVE ACTIVITIES ===

        #region === TO SCHEDULE ACTIVITIES ===

        /// <summary>
        /// Goes through the single-Contact overload, so the meeting is saved without an alarm and
        /// not marked timeless.
        /// </summary>
        public ActivityTemplate schedule_Meeting(Contact _C, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor)
        {
            ActivityType tp = actfwk.Activities.GetActivityType(StandardActivityType.Meeting);
            return schedule_Activity(_C, tp, _StartDateTime, _DurationMinutes, _Regarding, _Details, _ScheduleFor);
        }
        
        
        /// <summary>
        /// Builds an activity for a list of contacts and saves it with Update before any
        /// opportunity link. The link step re-reads the saved activity by its ActivityId, so it
        /// needs that id to exist.
        /// </summary>
        public ActivityTemplate schedule_Activity(ContactList _C,
            Opportunity opportunity,
            ActivityType _Type,
            DateTime _StartDateTime,
            int _DurationMinutes,
            String _Regarding,
            String _Details,
            User _ScheduleFor,
            Color? colour = null,
            String location = null)
        {
            // The end time is the start plus the duration, and _ScheduleFor.ID is passed to
            // CreateActivity; a null _ScheduleFor throws here.
            ActivityTemplate _A = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            foreach (Contact _Contact in _C) _A.ActivityContacts.Add(_Contact);

            _A.Regarding = _Regarding;
            _A.Details = _Details;
            // Only in this overload does a zero duration decide that the activity is timeless.
            _A.IsTimeless = (_DurationMinutes == 0);
            _A.IsAlarmed = false;

            // Colour and location are changed only when supplied, so the template's own values
            // stay otherwise.
            if (colour != null)
                _A.BannerColor = (Color)colour;
            if (location != null)
                _A.Location = location;

            _A.Update();

            if (opportunity != null)
            {
                // Now link Activity with Opportunity
                try
                {
                    // Any exception while linking is caught and dropped, so the activity stays
                    // saved without the opportunity link and the caller is not told.
                    ActivityList _AC = actfwk.Activities.GetActivityInstancesByActivityId(new Guid[] { _A.ActivityId });
                    if (_AC != null)
                    {
                        if (_AC.Count > 0)
                        {
                            _AC[0].SetOpportunities(actfwk.Opportunities.GetOpportunityAsOpportunityList(opportunity));
                            _AC[0].Update();
                        }
                    }
                }
                catch (System.Exception) { }
            }

            return _A;
        }
        /// <summary>
        /// Forwards to the next overload as not timeless and with no alarm.
        /// </summary>
        public ActivityTemplate schedule_Activity(ContactList _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor)
        {
            return schedule_Activity(_C, _Type, _StartDateTime, _DurationMinutes, _Regarding, _Details, _ScheduleFor, false, false, 0);
        }
        /// <summary>
        /// LeadMinutes is written only when the alarm is on, so the lead value is ignored
        /// otherwise.
        /// </summary>
        public ActivityTemplate schedule_Activity(ContactList _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor, Boolean _isTimeless, Boolean _hasAlarm, int _AlarmLeadMinutes)
        {
            ActivityTemplate _A = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            foreach (Contact _Contact in _C) _A.ActivityContacts.Add(_Contact);

            _A.Regarding = _Regarding;
            _A.Details = _Details;
            _A.IsTimeless = _isTimeless;
            _A.IsAlarmed = _hasAlarm;
            if (_hasAlarm)
                _A.LeadMinutes = _AlarmLeadMinutes;

            _A.Update();
            return _A;
        }
        
        /// <summary>
        /// Looks for an open activity of the same type whose StartDate equals _StartDateTime for
        /// this contact. When one exists, only its ExternalId is set, with no Update here.
        /// Otherwise a filled template is returned unsaved, so the caller must call Update.
        /// </summary>
        public IActivity schedule_Activity(Contact _C, ActivityType _Type, DateTime _StartDateTime, DateTime _EndDateTime, String _Regarding, String _Details, User _ScheduleFor, Boolean _isTimeless, Boolean _hasAlarm, int _AlarmLeadMinutes, string _ExternalId)
        {
            // A null sort criterion is passed, and the three comparisons select open activities of
            // this type on this start date.
            ActivityList lst = ac.actfwk.Activities.GetActivitiesForContact(null, new IActivityFilterCriteria[]
                        {
                            new ActivityComparisonFilterCriteria(new ActivityFieldDescriptor(ActivityField.StartDate), ComparisonFilterCriteria.Operation.Equals, _StartDateTime),
                            new ActivityComparisonFilterCriteria(new ActivityFieldDescriptor(ActivityField.IsCompleted), ComparisonFilterCriteria.Operation.Equals, 0),
                            new ActivityComparisonFilterCriteria(new ActivityFieldDescriptor(ActivityField.ActivityTypeId), ComparisonFilterCriteria.Operation.Equals, _Type.ActivityTypeId)
                        }, _C);
            if (lst != null && lst.Count > 0)
            {
                // The first match gets the id and is returned; any further matches are left as
                // they are.
                lst[0].ExternalId = _ExternalId;
                return lst[0];
            }
            else
            {
                ActivityTemplate a = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _EndDateTime, _ScheduleFor.ID);
                a.ActivityContacts.Add(_C);
                a.Regarding = _Regarding;
                a.Details = _Details;
                a.IsTimeless = _isTimeless;
                a.IsAlarmed = _hasAlarm;
                if (_hasAlarm)
                    a.LeadMinutes = _AlarmLeadMinutes;

                return a;
            }
        }
        
        /// <summary>
        /// Treats an open activity of the same type and with the same Regarding for this contact as
        /// a duplicate. Each match has only its StartTime moved and saved, while duration, details
        /// and links stay. With no match, a new activity is created and saved through the
        /// single-Contact overload.
        /// </summary>
        public void schedule_Activity_NoDuplicate(Contact _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor)
        {
            ActivityList lst = ac.actfwk.Activities.GetActivitiesForContact(null, new IActivityFilterCriteria[]
                        {
                            new ActivityComparisonFilterCriteria(new ActivityFieldDescriptor(ActivityField.IsCompleted), ComparisonFilterCriteria.Operation.Equals, 0),
                            new ActivityComparisonFilterCriteria(new ActivityFieldDescriptor(ActivityField.Regarding), ComparisonFilterCriteria.Operation.Equals, _Regarding),
                            new ActivityComparisonFilterCriteria(new ActivityFieldDescriptor(ActivityField.ActivityTypeId), ComparisonFilterCriteria.Operation.Equals, _Type.ActivityTypeId)
                        }, _C);
            if (lst != null && lst.Count > 0)
            {
                // Every matching activity is moved, not only the first one.
                foreach (Activity act in lst)
                {
                    act.StartTime = _StartDateTime;
                    act.Update();
                }
            }
            else
                schedule_Activity(_C, _Type, _StartDateTime, _DurationMinutes, _Regarding, _Details, _ScheduleFor);
        }
        
        
        /// <summary>
        /// Forwards to the next overload as not timeless and with no alarm.
        /// </summary>
        public ActivityTemplate schedule_Activity(Contact _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor)
        {
            return schedule_Activity(_C, _Type, _StartDateTime, _DurationMinutes, _Regarding, _Details, _ScheduleFor, false, false, 0);
        }
        /// <summary>
        /// Attaches one contact, writes the text and alarm settings, then saves with Update.
        /// </summary>
        public ActivityTemplate schedule_Activity(Contact _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor, Boolean _isTimeless, Boolean _hasAlarm, int _AlarmLeadMinutes)
        {
            ActivityTemplate _A = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            _A.ActivityContacts.Add(_C);

            _A.Regarding = _Regarding;
            _A.Details = _Details;
            _A.IsTimeless = _isTimeless;
            _A.IsAlarmed = _hasAlarm;
            if (_hasAlarm)
                _A.LeadMinutes = _AlarmLeadMinutes;

            _A.Update();
            return _A;
        }
        /// <summary>
        /// Links the activity to the one company through a single-entry list; no contacts are
        /// attached.
        /// </summary>
        public ActivityTemplate schedule_Activity(Company _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor, Boolean _isTimeless, Boolean _hasAlarm, int _AlarmLeadMinutes)
        {
            ActivityTemplate _A = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            _A.SetCompanies(ac.actfwk.Companies.GetCompanyAsCompanyList(_C));
                                                                                      
            _A.Regarding = _Regarding;
            _A.Details = _Details;
            _A.IsTimeless = _isTimeless;
            _A.IsAlarmed = _hasAlarm;
            if (_hasAlarm)
                _A.LeadMinutes = _AlarmLeadMinutes;

            _A.Update();
            return _A;
        }
        /// <summary>
        /// Links the activity to one opportunity, and when _LinkToContacts is set it also attaches
        /// that opportunity's contacts. A null or empty contact list attaches none.
        /// </summary>
        public ActivityTemplate schedule_Activity(Opportunity _O, Boolean _LinkToContacts, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor, Boolean _isTimeless, Boolean _hasAlarm, int _AlarmLeadMinutes)
        {
            ActivityTemplate _A = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            _A.SetOpportunities(ac.actfwk.Opportunities.GetOpportunityAsOpportunityList(_O));

            if (_LinkToContacts)
            {
                ContactList _C = _O.GetContacts();
                if (_C != null)
                {
                    if (_C.Count > 0)
                    {
                        foreach (Contact _Contact in _C)
                        {
                            _A.ActivityContacts.Add(_Contact);
                        }
                    }
                }
            }

            _A.Regarding = _Regarding;
            _A.Details = _Details;
            _A.IsTimeless = _isTimeless;
            _A.IsAlarmed = _hasAlarm;
            if (_hasAlarm)
                _A.LeadMinutes = _AlarmLeadMinutes;

            _A.Update();
            return _A;
        }
        /// <summary>
        /// Unlike the list overload, Location is written even when _Location is null.
        /// </summary>
        public ActivityTemplate schedule_Activity(Contact _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor, Boolean _isTimeless, Boolean _hasAlarm, int _AlarmLeadMinutes, String _Location)
        {
            ActivityTemplate _A = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            _A.ActivityContacts.Add(_C);

            _A.Regarding = _Regarding;
            _A.Details = _Details;
            _A.IsTimeless = _isTimeless;
            _A.IsAlarmed = _hasAlarm;
            if (_hasAlarm)
                _A.LeadMinutes = _AlarmLeadMinutes;
            _A.Location = _Location;

            _A.Update();
            return _A;
        }

        /// <summary>
        /// Priority and banner colour are always written, so the caller must supply both.
        /// </summary>
        public ActivityTemplate schedule_Activity(Contact _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor, Boolean _isTimeless, Boolean _hasAlarm, int _AlarmLeadMinutes, ActivityPriority _Priority, Color colour)
        {
            ActivityTemplate _A = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            _A.ActivityContacts.Add(_C);

            _A.Regarding = _Regarding;
            _A.Details = _Details;
            _A.IsTimeless = _isTimeless;
            _A.IsAlarmed = _hasAlarm;
            if (_hasAlarm)
                _A.LeadMinutes = _AlarmLeadMinutes;
            _A.Priority = _Priority;
            _A.BannerColor = colour;


            _A.Update();
            return _A;
        }
        /// <summary>
        /// A null opportunity list leaves the activity without opportunity links but still saves
        /// it.
        /// </summary>
        public ActivityTemplate schedule_Activity(Contact _C, OpportunityList _Opportunities, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor, Boolean _isTimeless, Boolean _hasAlarm, int _AlarmLeadMinutes)
        {
            ActivityTemplate _A = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            _A.ActivityContacts.Add(_C);

            if (_Opportunities != null)
                _A.SetOpportunities(_Opportunities);

            _A.Regarding = _Regarding;
            _A.Details = _Details;
            _A.IsTimeless = _isTimeless;
            _A.IsAlarmed = _hasAlarm;
            if (_hasAlarm)
                _A.LeadMinutes = _AlarmLeadMinutes;

            _A.Update();
            return _A;
        } 
        /// <summary>
        /// Links the activity to the group. When _Contacts is null, the scheduling user's own
        /// contact is attached, while an empty list attaches no contact at all.
        /// </summary>
        public ActivityTemplate schedule_Activity(Group _G, ContactList _Contacts, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor, Boolean _isTimeless, Boolean _hasAlarm, int _AlarmLeadMinutes)
        {
            ActivityTemplate _A = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            _A.SetGroups(actfwk.Groups.GetGroupAsGroupList(_G));

            _A.Regarding = _Regarding;
            _A.Details = _Details;
            _A.IsTimeless = _isTimeless;
            _A.IsAlarmed = _hasAlarm;
            if (_hasAlarm)
                _A.LeadMinutes = _AlarmLeadMinutes;

            if (_Contacts == null)
            {
                _A.ActivityContacts.Add(_ScheduleFor.Contact);
            }
            else
            {
                foreach (Contact _Contact in _Contacts)
                {
                    _A.ActivityContacts.Add(_Contact);
                }
            }

            _A.Update();
            return _A;
        }
        #endregion === TO SCHEDULE ACTIVITIES ===

        #region === TO SCHEDULE ACTIVITY SERIES ===

        /// <summary>
        /// Walks every series template and returns the first whose Name equals the argument
        /// exactly, case included; null when none matches.
        /// </summary>
        public ActivitySeries get_ActivitySeries(String _SeriesName)
        {
            ActivitySeriesList _SeriesList = actfwk.ActivitySeries.GetActivitySeriesTemplates();
            foreach (ActivitySeries _S in _SeriesList)
            {
                if (_S.Name == _SeriesName)
                {
                    return _S;
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing and reports nothing when the name is unknown. Otherwise each item of the
        /// series template is given an organizer if it has none, its contacts are replaced by
        /// _Contacts, and the series is then scheduled from _AnchorDate.
        /// </summary>
        public void schedule_ActivitySeries(Act.Framework.Users.User _RecordManager, String _SeriesName, Act.Framework.Contacts.ContactList _Contacts, DateTime _AnchorDate)
        {
            if (actfwk.ActivitySeries.ActivitySeriesNameExists(_SeriesName))
            {
                ActivitySeries _Series = get_ActivitySeries(_SeriesName);
                if (_Series != null)
                {

                    for (int _Index = 0; _Index < _Series.Items.Count; _Index++)
                    {
                        // Only items without an organizer get the record manager's calendar
                        // delegate grantor; existing organizers are kept.
                        if (_Series.Items[_Index].Organizer == null)
                            _Series.Items[_Index].Organizer = actfwk.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(_RecordManager.ID);
                        // Clearing before adding means the item keeps only the given contacts, not
                        // those stored in the template.
                        _Series.Items[_Index].ActivityContacts.Clear();
                        foreach (Contact _C in _Contacts)
                        {
                            _Series.Items[_Index].ActivityContacts.Add(_C);
                        }
                    }
                    actfwk.ActivitySeries.ScheduleActivitySeries(_Series, _AnchorDate);
                }
            }
        }

        /// <summary>
        /// Works like the overload above, but when _SeriesID is non-empty it also prefixes each
        /// item's Regarding with the id in brackets. clear_ActivitySeriesActivities later finds
        /// activities by that prefix.
        /// </summary>
        public void schedule_ActivitySeries(Act.Framework.Users.User _RecordManager, String _SeriesName, String _SeriesID, Act.Framework.Contacts.ContactList _Contacts, DateTime _AnchorDate)
        {
            if (actfwk.ActivitySeries.ActivitySeriesNameExists(_SeriesName))
            {
                ActivitySeries _Series = get_ActivitySeries(_SeriesName);
                if (_Series != null)
                {

                    for (int _Index = 0; _Index < _Series.Items.Count; _Index++)
                    {
                        if (!string.IsNullOrEmpty(_SeriesID))
                        {
                            // A leading "*" stays in front of the prefix. For example, with id
                            // "42", "*Call back" becomes "*[42] Call back" and "Call back" becomes
                            // "[42] Call back". A null Regarding throws at StartsWith.
                            if (_Series.Items[_Index].Regarding.StartsWith("*"))
                                _Series.Items[_Index].Regarding = string.Format("*[{0}] {1}", _SeriesID, _Series.Items[_Index].Regarding.Substring(1));
                            else
                                _Series.Items[_Index].Regarding = string.Format("[{0}] {1}", _SeriesID, _Series.Items[_Index].Regarding);
                        }
                            
                        // Organizer defaulting and contact replacement run for every item,
                        // whatever the series id.
                        if (_Series.Items[_Index].Organizer == null)
                            _Series.Items[_Index].Organizer = actfwk.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(_RecordManager.ID);
                        _Series.Items[_Index].ActivityContacts.Clear();
                        foreach (Contact _C in _Contacts)
                        {
                            _Series.Items[_Index].ActivityContacts.Add(_C);
                        }
                    }
                    actfwk.ActivitySeries.ScheduleActivitySeries(_Series, _AnchorDate);
                }
            }
        }

        #endregion ===== TO SCHEDULE ACTIVITY SERIES =====

        #region === TO CLEAR / DELETE ACTIVITIES ===

        /// <summary>
        /// Cleared activities are left alone; open ones are deleted as the current user's
        /// delegation grantor, with the true argument passed as is.
        /// </summary>
        public void delete_Activity(Activity ACTIVITY)
        {
            ActivityAccessor UserAccessor = actfwk.CalendarDelegates.UserAsDelegationGrantor();
            if (!ACTIVITY.IsCleared)
            {
                actfwk.Activities.DeleteActivity(ACTIVITY, UserAccessor, true);
            }
        }
        /// <summary>
        /// For each contact, deletes the open activities whose ActivitySeriesAppliedId equals
        /// _SeriesKey, so activities from other series or with no series survive.
        /// </summary>
        public void delete_ActivitySeries_OpenActivities(Act.Framework.Contacts.ContactList _Contacts, Guid _SeriesKey)
        {
            ActivityAccessor UserAccessor = actfwk.CalendarDelegates.UserAsDelegationGrantor();
            // new bool[1] holds a single false value, so the IsCompleted filter keeps only
            // activities not yet completed.
            IActivityFilterCriteria[] OpenActivityFilter = new IActivityFilterCriteria[] {
                new Act.Framework.Activities.ActivityInFilterCriteria(new ActivityFieldDescriptor(ActivityField.IsCompleted), new bool[1])               // Open Activities Only
            };
            // Sorting by StartDate only orders the loop below; it does not change which activities
            // are deleted.
            ActivitySortCriteria DateSortCriteria = new ActivitySortCriteria(new ActivityFieldDescriptor(ActivityField.StartDate), ListSortDirection.Ascending);

            foreach (Contact _C in _Contacts)
            {
                ActivityList _Activities = actfwk.Activities.GetActivitiesForContact(DateSortCriteria, OpenActivityFilter, _C, FirstInstanceRestriction.None);
                foreach (Activity _A in _Activities)
                {
                    // IsCleared is checked again on each activity before deletion, on top of the
                    // open-activities filter.
                    if (!_A.IsCleared)
                    {
                        if (_A.ActivitySeriesAppliedId == _SeriesKey)
                        {
                            // Delete the activity (Use UserAccessor so link isn't left)
                            actfwk.Activities.DeleteActivity(_A, UserAccessor, true);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// For each contact, deletes the open activities whose Regarding starts with "[" +
        /// _SeriesID + "]" or with the fixed text "[000000]". With id "42", "[42] Call" is deleted,
        /// but "*[42] Call", written by schedule_ActivitySeries for items starting with "*", is
        /// kept.
        /// </summary>
        public void clear_ActivitySeriesActivities(Act.Framework.Contacts.ContactList _Contacts, string _SeriesID)
        {
            ActivityAccessor UserAccessor = actfwk.CalendarDelegates.UserAsDelegationGrantor();
            // The same open-activities filter as above: one false value for IsCompleted.
            IActivityFilterCriteria[] OpenActivityFilter = new IActivityFilterCriteria[] {
                new Act.Framework.Activities.ActivityInFilterCriteria(new ActivityFieldDescriptor(ActivityField.IsCompleted), new bool[1])               // Open Activities Only
            };
            ActivitySortCriteria DateSortCriteria = new ActivitySortCriteria(new ActivityFieldDescriptor(ActivityField.StartDate), ListSortDirection.Ascending);

            foreach (Contact _C in _Contacts)
            {
                ActivityList _Activities = actfwk.Activities.GetActivitiesForContact(DateSortCriteria, OpenActivityFilter, _C, FirstInstanceRestriction.None);
                foreach (Activity _A in _Activities)
                {
                    if (!_A.IsCleared)
                    {
                        // && binds tighter than ||, so the "*" test applies only to the "[000000]"
                        // branch. A null Regarding throws here.
                        if (!_A.Regarding.StartsWith("*") && _A.Regarding.StartsWith("[000000]") 
                            || _A.Regarding.StartsWith(string.Format("[{0}]", _SeriesID)))
                        {
                            // Delete the activity (Use UserAccessor so link isn't left)
                            actfwk.Activities.DeleteActivity(_A, UserAccessor, true);
                        }
                    }
                }
            }
        }
        #endregion === TO CLEAR / DELETE ACTIVITIES ===
    }
}

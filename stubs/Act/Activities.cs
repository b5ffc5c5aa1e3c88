// A stand-in for the Act! SDK, written for this project from src's calls: activities, activity
// series, calendar delegates, histories and attachments. Plain and in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Act.Framework.ActivityAccessors;
using Act.Framework.Activities;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Framework.SupplementalFiles;
using Act.Framework.Users;
using Act.Shared.Collections;

namespace Act.Framework.ActivityAccessors
{
    /// <summary>A user acting on calendars.</summary>
    public class ActivityAccessor
    {
        internal ActivityAccessor(User user) { User = user; }
        public User User { get; }
    }
}

namespace Act.Framework.Activities
{
    public enum StandardActivityType { Call, Meeting, ToDo }

    public enum ActivityField { ActivityTypeId, StartTime, EndTime, StartDate, IsCompleted, Regarding }

    public enum FirstInstanceRestriction { None, FirstInstanceOnly }

    public class ActivityType
    {
        internal ActivityType(int id, string name) { ActivityTypeId = id; Name = name; }
        public int ActivityTypeId { get; }
        public string Name { get; }
        public override string ToString() => Name;
    }

    public class ActivityPriority
    {
        internal ActivityPriority(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() => Name;
    }

    public class ActivityContact
    {
        internal ActivityContact(Contact contact) { Contact = contact; }
        public Contact Contact { get; }
        public string FirstName => Contact.FirstName;
        public string LastName => Contact.LastName;
    }

    public class ActivityContactCollection : IEnumerable<ActivityContact>
    {
        internal readonly List<Contact> Contacts = new List<Contact>();
        public int Count => Contacts.Count;
        public void Add(Contact contact) { if (contact != null && !Contacts.Contains(contact)) Contacts.Add(contact); }
        public void Clear() => Contacts.Clear();
        public IEnumerator<ActivityContact> GetEnumerator() => Contacts.Select(c => new ActivityContact(c)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IActivity
    {
        string Details { get; }
        string Duration { get; }
        DateTime OccurTime { get; }
        DateTime OccurEndTime { get; }
        string Location { get; }
        ActivityPriority Priority { get; }
        string Regarding { get; }
        string ScheduledBy { get; }
        string ScheduledFor { get; }
        string ScheduledWith { get; }
        string ScheduledWithCompany { get; }
        string ScheduledWithPhone { get; }
        string TimeAndDurationString { get; }
        ActivityType Type { get; }
        ActivityContactCollection ActivityContacts { get; }
    }

    /// <summary>What an activity holds; a template and its saved activity share it.</summary>
    public abstract class ActivityBase : IActivity
    {
        internal readonly ActivityManager Manager;
        internal ActivityBase(ActivityManager manager) { Manager = manager; }

        public Guid ActivityId { get; internal set; } = Guid.NewGuid();
        public ActivityType Type { get; internal set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Regarding { get; set; } = "";
        public string Details { get; set; } = "";
        public bool IsTimeless { get; set; }
        public bool IsAlarmed { get; set; }
        public int LeadMinutes { get; set; }
        public System.Drawing.Color BannerColor { get; set; }
        public string Location { get; set; }
        public ActivityPriority Priority { get; set; }
        public string ExternalId { get; set; }
        public bool IsCleared { get; internal set; }
        public Guid ActivitySeriesAppliedId { get; internal set; }
        internal User ScheduledForUser, ScheduledByUser;
        internal List<Opportunity> Opportunities = new List<Opportunity>();
        internal List<Company> Companies = new List<Company>();
        internal List<Group> Groups = new List<Group>();
        public ActivityContactCollection ActivityContacts { get; internal set; } = new ActivityContactCollection();

        public DateTime OccurTime => StartTime;
        public DateTime OccurEndTime => EndTime;
        public string Duration => ActivityDateTimeUtilities.DurationString(EndTime - StartTime, false);
        public string TimeAndDurationString => IsTimeless ? "Timeless" : StartTime.ToShortTimeString() + " (" + Duration + ")";
        public string ScheduledBy => ScheduledByUser?.DisplayName ?? "";
        public string ScheduledFor => ScheduledForUser?.DisplayName ?? "";
        public string ScheduledWith => string.Join("; ", ActivityContacts.Contacts.Select(c => c.FullName));
        public string ScheduledWithCompany => ActivityContacts.Contacts.Select(c => (string)c.Get("Company")).FirstOrDefault() ?? "";
        public string ScheduledWithPhone => ActivityContacts.Contacts.Select(c => (string)c.Get("Phone")).FirstOrDefault() ?? "";

        public void SetOpportunities(OpportunityList list) => Opportunities = list.ToList();
        public void SetCompanies(CompanyList list) => Companies = list.ToList();
        public void SetGroups(GroupList list) => Groups = list.ToList();

        internal void CopyTo(ActivityBase other)
        {
            other.ActivityId = ActivityId;
            other.Type = Type;
            other.StartTime = StartTime;
            other.EndTime = EndTime;
            other.Regarding = Regarding;
            other.Details = Details;
            other.IsTimeless = IsTimeless;
            other.IsAlarmed = IsAlarmed;
            other.LeadMinutes = LeadMinutes;
            other.BannerColor = BannerColor;
            other.Location = Location;
            other.Priority = Priority;
            other.ExternalId = ExternalId;
            other.IsCleared = IsCleared;
            other.ActivitySeriesAppliedId = ActivitySeriesAppliedId;
            other.ScheduledForUser = ScheduledForUser;
            other.ScheduledByUser = ScheduledByUser;
            other.Opportunities = Opportunities.ToList();
            other.Companies = Companies.ToList();
            other.Groups = Groups.ToList();
            other.ActivityContacts = new ActivityContactCollection();
            foreach (var c in ActivityContacts.Contacts) other.ActivityContacts.Add(c);
        }
    }

    /// <summary>A saved activity.</summary>
    public class Activity : ActivityBase
    {
        internal Activity(ActivityManager manager) : base(manager) { }

        public void Update() => Manager.Save(this);

        /// <summary>Clears the activity, recording a completed history of its type.</summary>
        public History Clear()
        {
            IsCleared = true;
            Update();
            var histories = Manager.Store.Histories;
            var type = histories.GetHistoryTypes(Type, true).FirstOrDefault(t => t.ClearType == HistoryClearType.Completed);
            var history = histories.CreateHistory(new ContactList(ActivityContacts.Contacts), null, null, null, Guid.Empty, type, false, StartTime, EndTime,
                Regarding, Details, null, ScheduledByUser?.ID ?? Guid.Empty, ScheduledForUser?.ID ?? Guid.Empty);
            history.ActivityClearedId = ActivityId;
            history.Update();
            return history;
        }
    }

    /// <summary>A new activity; Update saves it as an Activity with the same ActivityId.</summary>
    public class ActivityTemplate : ActivityBase
    {
        internal ActivityTemplate(ActivityManager manager) : base(manager) { }

        public void Update()
        {
            var saved = Manager.Find(ActivityId) ?? new Activity(Manager);
            CopyTo(saved);
            Manager.Save(saved);
        }
    }

    public class ActivityList : ItemList<Activity> { internal ActivityList(IEnumerable<Activity> items) : base(items) { } }

    public class ActivityFieldDescriptor
    {
        public ActivityFieldDescriptor(ActivityField field) { Field = field; }
        public ActivityField Field { get; }

        internal object GetValue(ActivityBase a)
        {
            switch (Field)
            {
                case ActivityField.ActivityTypeId: return a.Type.ActivityTypeId;
                case ActivityField.StartTime: return a.StartTime;
                case ActivityField.EndTime: return a.EndTime;
                case ActivityField.StartDate: return a.StartTime.Date;
                case ActivityField.IsCompleted: return a.IsCleared;
                default: return a.Regarding;
            }
        }
    }

    public class ActivitySortCriteria
    {
        public ActivitySortCriteria(ActivityFieldDescriptor field, ListSortDirection direction) { Field = field; Direction = direction; }
        public ActivityFieldDescriptor Field { get; }
        public ListSortDirection Direction { get; }
    }

    public interface IActivityFilterCriteria
    {
        bool Matches(Activity activity);
    }

    public class ActivityInFilterCriteria : IActivityFilterCriteria
    {
        readonly ActivityFieldDescriptor field; readonly object[] values;
        public ActivityInFilterCriteria(ActivityFieldDescriptor field, int[] values) { this.field = field; this.values = values.Cast<object>().ToArray(); }
        public ActivityInFilterCriteria(ActivityFieldDescriptor field, bool[] values) { this.field = field; this.values = values.Cast<object>().ToArray(); }
        public bool Matches(Activity activity) => values.Contains(field.GetValue(activity));
    }

    public class ActivityDateFilterCriteria : IActivityFilterCriteria
    {
        readonly ActivityFieldDescriptor field; readonly DateTime from, to;
        public ActivityDateFilterCriteria(ActivityFieldDescriptor field, DateTime from, DateTime to) { this.field = field; this.from = from; this.to = to; }
        public bool Matches(Activity activity)
        {
            var value = (DateTime)field.GetValue(activity);
            return value >= from && value <= to;
        }
    }

    public class ActivityComparisonFilterCriteria : IActivityFilterCriteria
    {
        readonly ActivityFieldDescriptor field; readonly object value;
        public ActivityComparisonFilterCriteria(ActivityFieldDescriptor field, ComparisonFilterCriteria.Operation operation, object value) { this.field = field; this.value = value; }

        /// <summary>Equality with the field's value: a date by its day, a flag against 0 / 1.</summary>
        public bool Matches(Activity activity)
        {
            var actual = field.GetValue(activity);
            if (actual is bool) return (bool)actual == Convert.ToBoolean(value);
            if (actual is DateTime && value is DateTime) return ((DateTime)actual).Date == ((DateTime)value).Date;
            return Equals(actual?.ToString(), value?.ToString());
        }
    }

    public static class ActivityDateTimeUtilities
    {
        /// <summary>Reads text such as "1 hour 30 minutes", "2 days" or "45 min".</summary>
        public static TimeSpan ParseDurationString(string duration)
        {
            var result = TimeSpan.Zero;
            var words = (duration ?? "").ToLowerInvariant().Replace(",", " ").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i + 1 < words.Length; i += 2)
            {
                double n = double.Parse(words[i], System.Globalization.CultureInfo.InvariantCulture);
                string unit = words[i + 1];
                if (unit.StartsWith("w")) result += TimeSpan.FromDays(7 * n);
                else if (unit.StartsWith("d")) result += TimeSpan.FromDays(n);
                else if (unit.StartsWith("h")) result += TimeSpan.FromHours(n);
                else if (unit.StartsWith("m")) result += TimeSpan.FromMinutes(n);
                else throw new FormatException("Unknown duration unit: " + unit);
            }
            return result;
        }

        /// <summary>Days, hours and minutes, e.g. "1 hour 30 minutes"; abbreviated as "1 hr 30 min".</summary>
        public static string DurationString(TimeSpan duration, bool abbreviated)
        {
            var parts = new List<string>();
            Action<int, string, string> add = (n, unit, abbr) => { if (n != 0) parts.Add(n + " " + (abbreviated ? abbr : unit + (n == 1 ? "" : "s"))); };
            add(duration.Days, "day", "d");
            add(duration.Hours, "hour", "hr");
            add(duration.Minutes, "minute", "min");
            return parts.Count == 0 ? (abbreviated ? "0 min" : "0 minutes") : string.Join(" ", parts);
        }
    }

    public class ActivityManager
    {
        internal readonly Store Store;
        readonly List<Activity> activities = new List<Activity>();
        readonly List<ActivityType> types = new List<ActivityType> { new ActivityType(1, "Call"), new ActivityType(2, "Meeting"), new ActivityType(3, "To-do") };
        readonly ActivityPriority[] priorities = { new ActivityPriority("Low"), new ActivityPriority("Medium"), new ActivityPriority("High") };

        internal ActivityManager(Store store) { Store = store; }

        public DateTime MAX_SMALL_DATE_TIME => new DateTime(2079, 6, 6, 23, 59, 0);

        internal Activity Find(Guid activityId) => activities.FirstOrDefault(a => a.ActivityId == activityId);
        internal void Save(Activity activity) { if (!activities.Contains(activity)) activities.Add(activity); }

        /// <summary>By name, ignoring case; null when there is none.</summary>
        public ActivityType GetActivityType(string name) => types.FirstOrDefault(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        public ActivityType GetActivityType(StandardActivityType type) => types[(int)type];
        public ActivityType[] GetActivityTypes(bool includeSystemTypes) => types.ToArray();
        public ActivityPriority[] GetActivityPriorities() => priorities.ToArray();

        public ActivityTemplate CreateActivity(ActivityType type, DateTime start, DateTime end, Guid scheduleForUserId) =>
            new ActivityTemplate(this)
            {
                Type = type, StartTime = start, EndTime = end, Priority = priorities[0],
                ScheduledForUser = Store.UserManager.GetUser(scheduleForUserId), ScheduledByUser = Store.Sessions.LastOrDefault()
            };

        static IEnumerable<Activity> Sort(IEnumerable<Activity> list, ActivitySortCriteria sort) =>
            sort == null ? list : sort.Direction == ListSortDirection.Descending
                ? list.OrderByDescending(a => sort.Field.GetValue(a), Values.Comparer)
                : list.OrderBy(a => sort.Field.GetValue(a), Values.Comparer);

        static bool Filter(Activity a, IActivityFilterCriteria[] filters) => filters == null || filters.All(f => f.Matches(a));

        /// <summary>Activities starting from..to that pass every filter.</summary>
        public ActivityList GetActivityList(ActivitySortCriteria sort, IActivityFilterCriteria[] filters, DateTime from, DateTime to) =>
            new ActivityList(Sort(activities.Where(a => a.StartTime >= from && a.StartTime <= to && Filter(a, filters)), sort));

        /// <summary>Activities on the calendar between from and to, for the given users (all when none are given).</summary>
        public Activity[] GetActivitiesForCalendar(IActivityFilterCriteria[] filters, ActivityAccessor[] accessors, bool includePrivate, DateTime from, DateTime to) =>
            activities.Where(a => a.StartTime < to && a.EndTime >= from && Filter(a, filters)
                && (accessors == null || accessors.Length == 0 || accessors.Any(x => x.User == a.ScheduledForUser))).OrderBy(a => a.StartTime).ToArray();

        public ActivityList GetActivityInstancesByActivityId(Guid[] ids) => new ActivityList(activities.Where(a => ids.Contains(a.ActivityId)));

        public ActivityList GetActivitiesForContact(ActivitySortCriteria sort, IActivityFilterCriteria[] filters, Contact contact) =>
            GetActivitiesForContact(sort, filters, contact, FirstInstanceRestriction.None);

        public ActivityList GetActivitiesForContact(ActivitySortCriteria sort, IActivityFilterCriteria[] filters, Contact contact, FirstInstanceRestriction restriction) =>
            new ActivityList(Sort(activities.Where(a => a.ActivityContacts.Contacts.Contains(contact) && Filter(a, filters)), sort));

        public ContactList ActivityContactsAsContactList(IActivity activity, SortCriteria[] sort = null) =>
            activity == null ? null : new ContactList(Sorter.Sort(activity.ActivityContacts.Contacts, sort));

        public void DeleteActivity(Activity activity, ActivityAccessor accessor, bool deleteSeries) => activities.Remove(activity);
    }
}

namespace Act.Framework.ActivitySeries
{
    public class ActivitySeriesItem
    {
        internal ActivitySeriesItem(ActivityType type, int dayOffset, int durationMinutes, string regarding)
        {
            Type = type; DayOffset = dayOffset; DurationMinutes = durationMinutes; Regarding = regarding;
        }
        public ActivityType Type { get; }
        public int DayOffset { get; }
        public int DurationMinutes { get; }
        public string Regarding { get; set; }
        public ActivityAccessor Organizer { get; set; }
        public ActivityContactCollection ActivityContacts { get; } = new ActivityContactCollection();
    }

    public class ActivitySeriesItemList
    {
        internal readonly List<ActivitySeriesItem> Items = new List<ActivitySeriesItem>();
        public int Count => Items.Count;
        public ActivitySeriesItem this[int index] => Items[index];
    }

    /// <summary>A named set of activities scheduled together from an anchor date.</summary>
    public class ActivitySeries
    {
        internal ActivitySeries(string name) { Name = name; }
        public Guid ID { get; private set; } = Guid.NewGuid();
        public string Name { get; }
        public ActivitySeriesItemList Items { get; } = new ActivitySeriesItemList();

        /// <summary>Adds an activity dayOffset days after the anchor date.</summary>
        public ActivitySeriesItem AddItem(ActivityType type, int dayOffset, int durationMinutes, string regarding)
        {
            var item = new ActivitySeriesItem(type, dayOffset, durationMinutes, regarding);
            Items.Items.Add(item);
            return item;
        }

        /// <summary>The series as read afresh from the database: changes to the copy are not kept.</summary>
        internal ActivitySeries Copy()
        {
            var copy = new ActivitySeries(Name) { ID = ID };
            foreach (var i in Items.Items)
            {
                var item = copy.AddItem(i.Type, i.DayOffset, i.DurationMinutes, i.Regarding);
                item.Organizer = i.Organizer;
                foreach (var c in i.ActivityContacts.Contacts) item.ActivityContacts.Add(c);
            }
            return copy;
        }
    }

    public class ActivitySeriesList : ItemList<ActivitySeries> { internal ActivitySeriesList(IEnumerable<ActivitySeries> items) : base(items) { } }

    public class ActivitySeriesManager
    {
        readonly Store store;
        readonly List<ActivitySeries> templates = new List<ActivitySeries>();
        internal ActivitySeriesManager(Store store) { this.store = store; }

        public ActivitySeries CreateActivitySeriesTemplate(string name)
        {
            var series = new ActivitySeries(name);
            templates.Add(series);
            return series;
        }

        public ActivitySeriesList GetActivitySeriesTemplates() => new ActivitySeriesList(templates.Select(t => t.Copy()));
        public bool ActivitySeriesNameExists(string name) => templates.Any(t => t.Name == name);

        /// <summary>
        /// Schedules each item for its contacts, at the anchor date plus the item's offset, for
        /// its organizer. Every activity carries the series' ID as its applied ID.
        /// </summary>
        public void ScheduleActivitySeries(ActivitySeries series, DateTime anchor)
        {
            foreach (var item in series.Items.Items)
            {
                var start = anchor.AddDays(item.DayOffset);
                var user = item.Organizer?.User ?? store.Sessions.LastOrDefault();
                var template = store.Activities.CreateActivity(item.Type, start, start.AddMinutes(item.DurationMinutes), user?.ID ?? Guid.Empty);
                template.Regarding = item.Regarding;
                template.ActivitySeriesAppliedId = series.ID;
                foreach (var c in item.ActivityContacts.Contacts) template.ActivityContacts.Add(c);
                template.Update();
            }
        }
    }
}

namespace Act.Framework.CalendarDelegates
{
    public enum CalendarAccessLevel { None, View, AddView, Full }

    /// <summary>Another user's access to a calendar.</summary>
    public class UserCalendarDelegate
    {
        internal UserCalendarDelegate(User user, CalendarAccessLevel level) { UserID = user.ID; RoleID = user.Role.RoleID; CalendarAccessLevel = level; }
        public Guid UserID { get; }
        public int RoleID { get; }
        public CalendarAccessLevel CalendarAccessLevel { get; set; }
    }

    public class CalendarDelegateManager
    {
        readonly Store store;
        readonly Dictionary<Guid, Dictionary<Guid, CalendarAccessLevel>> grants = new Dictionary<Guid, Dictionary<Guid, CalendarAccessLevel>>();
        internal CalendarDelegateManager(Store store) { this.store = store; }

        User Current => store.Sessions.LastOrDefault();

        /// <summary>Every other user, with the access the current user's calendar grants them.</summary>
        public UserCalendarDelegate[] UserDelegateList() => UserDelegateList(Current.ID);

        /// <summary>Every user but the given one, with the access that user's calendar grants them.</summary>
        public UserCalendarDelegate[] UserDelegateList(Guid userId)
        {
            Dictionary<Guid, CalendarAccessLevel> granted;
            grants.TryGetValue(userId, out granted);
            return store.UserManager.Users.Where(u => u.ID != userId).Select(u =>
            {
                CalendarAccessLevel level = CalendarAccessLevel.None;
                if (granted != null) granted.TryGetValue(u.ID, out level);
                return new UserCalendarDelegate(u, level);
            }).ToArray();
        }

        public void UpdateDelegateAccess(Guid userId, UserCalendarDelegate[] delegates)
        {
            if (!grants.ContainsKey(userId)) grants[userId] = new Dictionary<Guid, CalendarAccessLevel>();
            foreach (var d in delegates.Where(d => d.UserID != userId)) grants[userId][d.UserID] = d.CalendarAccessLevel;
        }

        public ActivityAccessor GetCalendarDelegateGrantorByAccessorId(Guid userId) => new ActivityAccessor(store.UserManager.GetUser(userId));
        public ActivityAccessor UserAsDelegationGrantor() => new ActivityAccessor(Current);
    }
}

namespace Act.Framework.Histories
{
    public enum HistoryField { StartTime, HistoryType, Regarding }
    public enum HistoryClearType { None, Completed, NotCompleted }
    public enum AggregationType { All, Self }

    public class HistoryType
    {
        internal HistoryType(int id, string name, string activityTypeName, HistoryClearType clearType, bool isDefault)
        {
            HistoryTypeId = id; Name = name; ActivityTypeName = activityTypeName; ClearType = clearType; IsDefault = isDefault;
        }
        public int HistoryTypeId { get; }
        public string Name { get; }
        public string ActivityTypeName { get; }
        public HistoryClearType ClearType { get; }
        public bool IsDefault { get; }
        public override string ToString() => Name;
    }

    public class History
    {
        readonly HistoryManager manager;
        internal History(HistoryManager manager) { this.manager = manager; }

        public Guid HistoryID { get; } = Guid.NewGuid();
        public HistoryType HistoryType { get; internal set; }
        public int HistoryTypeID => HistoryType.HistoryTypeId;
        public bool IsPrivate { get; internal set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Regarding { get; set; }
        public string Details { get; set; }
        public DateTime CreateDate { get; internal set; }
        public DateTime EditDate { get; internal set; }
        public Guid ActivityClearedId { get; internal set; }
        internal User Creator, Manager;
        internal Attachment Attachment;
        internal readonly List<Contact> Contacts = new List<Contact>();
        internal readonly List<Company> Companies = new List<Company>();
        internal readonly List<Group> Groups = new List<Group>();
        internal readonly List<Opportunity> Opportunities = new List<Opportunity>();

        public OpportunityList OpportunityList => new OpportunityList(Opportunities);
        public string Duration => ActivityDateTimeUtilities.DurationString(EndTime - StartTime, false);
        public string ManageUserName => Manager?.DisplayName ?? "";
        public bool HasAttachment => Attachment != null;
        public string AttachmentDisplayName => Attachment?.DisplayName;
        public string AttachmentFileName => Attachment?.FileName;

        public void Update()
        {
            if (CreateDate == DateTime.MinValue) CreateDate = DateTime.Now;
            EditDate = DateTime.Now;
            manager.Save(this);
        }
    }

    public class HistoryList : ItemList<History> { internal HistoryList(IEnumerable<History> items) : base(items) { } }

    public class HistoryFieldDescriptor
    {
        public HistoryFieldDescriptor(HistoryField field) { Field = field; }
        public HistoryField Field { get; }

        internal object GetValue(History h)
        {
            switch (Field)
            {
                case HistoryField.StartTime: return h.StartTime;
                case HistoryField.HistoryType: return h.HistoryTypeID;
                default: return h.Regarding;
            }
        }
    }

    public class HistorySortCriteria
    {
        public HistorySortCriteria(HistoryFieldDescriptor field, ListSortDirection direction) { Field = field; Direction = direction; }
        public HistoryFieldDescriptor Field { get; }
        public ListSortDirection Direction { get; }
    }

    public class HistoryManager
    {
        readonly Store store;
        readonly List<History> histories = new List<History>();
        readonly List<HistoryType> types = new List<HistoryType>
        {
            new HistoryType(3, "Field Changed", "", HistoryClearType.None, false),
            new HistoryType(18, "Access Changed", "", HistoryClearType.None, false),
            new HistoryType(57, "Opportunity Won", "", HistoryClearType.None, false),
            new HistoryType(58, "Opportunity Lost", "", HistoryClearType.None, false),
            new HistoryType(59, "Opportunity Created", "", HistoryClearType.None, false),
            new HistoryType(60, "Opportunity Inactive", "", HistoryClearType.None, false),
            new HistoryType(61, "Opportunity Stage Changed", "", HistoryClearType.None, false),
            new HistoryType(66, "Opportunity Reopened", "", HistoryClearType.None, false),
            new HistoryType(100, "Library Document", "", HistoryClearType.None, false),
            new HistoryType(101, "Note", "", HistoryClearType.None, false),
            new HistoryType(201, "Call Completed", "Call", HistoryClearType.Completed, true),
            new HistoryType(202, "Call Attempted", "Call", HistoryClearType.NotCompleted, false),
            new HistoryType(211, "Meeting Held", "Meeting", HistoryClearType.Completed, true),
            new HistoryType(212, "Meeting Not Held", "Meeting", HistoryClearType.NotCompleted, false),
            new HistoryType(221, "To-do Done", "To-do", HistoryClearType.Completed, true),
            new HistoryType(222, "To-do Not Done", "To-do", HistoryClearType.NotCompleted, false),
        };

        internal HistoryManager(Store store) { this.store = store; }

        internal void Save(History history) { if (!histories.Contains(history)) histories.Add(history); }

        public History CreateHistory(ContactList contacts, GroupList groups, CompanyList companies, OpportunityList opportunities, Guid id,
                                     HistoryType type, bool isPrivate, DateTime start, DateTime end, string regarding, string details,
                                     Attachment attachment, Guid createUserId, Guid recordManagerId)
        {
            var h = new History(this)
            {
                HistoryType = type, IsPrivate = isPrivate, StartTime = start, EndTime = end, Regarding = regarding, Details = details,
                Attachment = attachment, Creator = store.UserManager.GetUser(createUserId), Manager = store.UserManager.GetUser(recordManagerId)
            };
            if (contacts != null) h.Contacts.AddRange(contacts);
            if (groups != null) h.Groups.AddRange(groups);
            if (companies != null) h.Companies.AddRange(companies);
            if (opportunities != null) h.Opportunities.AddRange(opportunities);
            return h;
        }

        public History GetHistoryByID(Guid id) => histories.FirstOrDefault(h => h.HistoryID == id);

        public HistoryList GetHistories(Activity activity) => new HistoryList(histories.Where(h => h.ActivityClearedId == activity.ActivityId));

        HistoryList Select(HistorySortCriteria[] sort, Func<History, bool> linked, IFilterCriteria[] filters)
        {
            var found = histories.Where(h => linked(h) && (filters == null || filters.All(f => f.Matches(h))));
            if (sort != null)
                foreach (var s in sort.Reverse())
                    found = s.Direction == ListSortDirection.Descending
                        ? found.OrderByDescending(h => s.Field.GetValue(h), Values.Comparer)
                        : found.OrderBy(h => s.Field.GetValue(h), Values.Comparer);
            return new HistoryList(found);
        }

        /// <summary>The histories of a contact (all histories when no contact is given).</summary>
        public HistoryList GetHistories(HistorySortCriteria[] sort, Contact contact, IFilterCriteria[] filters, bool includePrivate) =>
            Select(sort, h => contact == null || h.Contacts.Contains(contact), filters);

        /// <summary>The histories of a company; with AggregationType.All also those of its contacts.</summary>
        public HistoryList GetHistories(HistorySortCriteria[] sort, Company company, AggregationType aggregation, IFilterCriteria[] filters, bool includePrivate) =>
            Select(sort, h => h.Companies.Contains(company) || (aggregation == AggregationType.All && h.Contacts.Any(c => c.CompanyID == company.ID)), filters);

        /// <summary>The histories of a group.</summary>
        public HistoryList GetHistories(HistorySortCriteria[] sort, Group group, AggregationType aggregation, IFilterCriteria[] filters, bool includePrivate) =>
            Select(sort, h => h.Groups.Contains(group), filters);

        public HistoryList GetHistories(HistorySortCriteria[] sort, Opportunity opportunity, IFilterCriteria[] filters, bool includePrivate) =>
            Select(sort, h => h.Opportunities.Contains(opportunity), filters);

        /// <summary>By name, ignoring case; null when there is none.</summary>
        public HistoryType GetHistoryType(string result) => types.FirstOrDefault(t => t.Name.Equals(result, StringComparison.OrdinalIgnoreCase));

        /// <summary>The results of an activity type.</summary>
        public HistoryType[] GetHistoryTypes(ActivityType activityType, bool includeSystem, bool includeInactive) => GetHistoryTypes(activityType, includeSystem);
        public HistoryType[] GetHistoryTypes(ActivityType activityType, bool includeSystem) => types.Where(t => t.ActivityTypeName == activityType.Name).ToArray();
    }
}

namespace Act.Framework.SupplementalFiles
{
    public enum AttachmentMate { DiaryEntry }

    public class Attachment
    {
        internal Attachment(string displayName, string fileName, bool isShortcut) { DisplayName = displayName; FileName = fileName; IsShortcut = isShortcut; }
        public string DisplayName { get; }
        /// <summary>The attached file: a copy in the Attachments folder, or the original for a shortcut.</summary>
        public string FileName { get; }
        public bool IsShortcut { get; }
    }

    public class Workgroup
    {
        internal Workgroup(string path) { Path = path; }
        /// <summary>The database's supplemental files folder, without a trailing separator.</summary>
        public string Path { get; }
    }

    public class SupplementalFileManager
    {
        internal SupplementalFileManager(Store store)
        {
            var folder = Path.Combine(Path.GetTempPath(), "Act", store.Name + "-database files");
            Directory.CreateDirectory(folder);
            Workgroup = new Workgroup(folder);
        }

        public Workgroup Workgroup { get; }

        /// <summary>Copies the file into the Attachments folder.</summary>
        public Attachment CreateAttachment(AttachmentMate mate, string path, string name, bool removeOriginal)
        {
            var folder = Path.Combine(Workgroup.Path, "Attachments");
            Directory.CreateDirectory(folder);
            var copy = Path.Combine(folder, name);
            File.Copy(path, copy, true);
            if (removeOriginal) File.Delete(path);
            return new Attachment(name, copy, false);
        }

        /// <summary>Points at the file where it is.</summary>
        public Attachment CreateShortcutAttachment(AttachmentMate mate, string path, string name, bool removeOriginal) => new Attachment(name, path, true);
    }
}

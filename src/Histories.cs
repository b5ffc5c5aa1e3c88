/*
 * Wraps the ActFramework history API, reached through an ActLibrary, to create history records,
 * query them for a contact, company, group or opportunity, classify them by history type ID and
 * read their fields as text. NewHistory is the one creation path: the daily-limit and
 * library-document helpers build their entity lists and attachment options and then call it. Most
 * queries go through GetContactHistories and its company, group and opportunity variants, which
 * build filter criteria and sort newest first. The GetLibraryDocument overloads scan those results
 * for a matching attachment. The only state is the framework reference taken in the constructor,
 * which every member relies on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.Access;
using Act.Framework.Accessors;
using Act.Framework.Authorizations;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Framework.SupplementalFields;
using Act.Framework.SupplementalFiles;
using Act.Framework.ComponentModel;
using Act.Framework.Security;
using Act.Shared.Collections;

namespace IxviVex
{
    /// <summary>
    /// Stateless apart from the framework reference, so one instance can serve any number of create
    /// and query calls against the same ActLibrary.
    /// </summary>
    public class Histories
    {
        /// <summary>
        /// Framework handle read from act.actfwk in the constructor; every history, contact, group,
        /// company and opportunity call below goes through it.
        /// </summary>
        ActFramework actfwk;
        public ActLibrary act { get; private set; }

        /// <summary>
        /// The library's actfwk is read once here, so the passed ActLibrary must already hold its
        /// framework when this runs.
        /// </summary>
        public Histories(ActLibrary _ActLibrary)
        {
            act = _ActLibrary;
            actfwk = act.actfwk;
        }


        // ------------------------------------------------------------------------------------------------------------
        // HISTORIES : CREATION and ASSIGNMENT
        // ------------------------------------------------------------------------------------------------------------
        
        public History NewHistory(HistoryType _HistoryType, DateTime? _StartTime = null, double _DurationMinutes = 0, 
                                  string _Regarding = "", string _Details = "",
                                  bool _IsPrivate = false, string _AttachmentFilename = null, bool _AttachAsShortcut = false,
                                  ContactList _Contacts = null, CompanyList _Companies = null, GroupList _Groups = null, OpportunityList _Opportunities = null,
                                  Guid? _RecordManagerID = null)
        {
            // Existence is checked before anything is built, so a missing file throws
            // FileNotFoundException with no attachment or history created.
            if (!string.IsNullOrEmpty(_AttachmentFilename))
                if (!File.Exists(_AttachmentFilename))
                    throw new FileNotFoundException(_AttachmentFilename);

            // A missing start time means now; it is resolved once so start and end below share the
            // same base value.
            if (!_StartTime.HasValue)
                _StartTime = DateTime.Now;
            
            Attachment attachment = null;
            History history;

            // With no filename the attachment stays null and the history is created without one.
            if (!string.IsNullOrEmpty(_AttachmentFilename))
            {
                // FileInfo supplies the display name without directories, so "reports/q1.pdf" is
                // attached as "q1.pdf" while the full path is still given as the source.
                FileInfo f = new FileInfo(_AttachmentFilename);
                if (_AttachAsShortcut)
                    attachment = actfwk.SupplementalFileManager.CreateShortcutAttachment(AttachmentMate.DiaryEntry, _AttachmentFilename, f.Name, false);
                else
                    attachment = actfwk.SupplementalFileManager.CreateAttachment(AttachmentMate.DiaryEntry, _AttachmentFilename, f.Name, false);
            }

            // End time is start plus the duration in minutes, so 10:00 with 45 gives 10:45 and the
            // default of 0 gives end equal to start. The current user is passed as creator, and
            // also as record manager unless _RecordManagerID has a value.
            history = 
                actfwk.Histories.CreateHistory(_Contacts, _Groups, _Companies, _Opportunities,
                                               Guid.Empty,
                                               _HistoryType, _IsPrivate, _StartTime.Value, _StartTime.Value.AddMinutes(_DurationMinutes),
                                               _Regarding, _Details, attachment,
                                               actfwk.CurrentUser.ID, (_RecordManagerID.HasValue ? _RecordManagerID.Value : actfwk.CurrentUser.ID));

            // Update is called once after creation, before the history is handed back.
            history.Update();

            return history;
        }

        public History NewHistory_DailyLimit(int _DailyLimit, HistoryType _HistoryType, DateTime _StartTime, double _DurationMinutes = 0, 
                                             string _Regarding = "", string _Details = "",
                                             bool _IsPrivate = false, string _AttachmentFilename = null, bool _AttachAsShortcut = false,
                                             Contact _Contact = null,
                                             Guid? _RecordManagerID = null)
        {
            // The window runs from midnight of _StartTime's day to midnight of the next, so a
            // start at 14:30 counts every history of the same type and regarding on that day. The
            // regarding default of "" is non-null, so it still adds an equality filter.
            HistoryList histories = GetContactHistories(_Contact, new List<HistoryType>() { _HistoryType }, _Regarding, _StartTime.Date, _StartTime.Date.AddDays(1));

            // Returning null signals that the limit was already reached, so callers must treat
            // null as "skipped" rather than as a failure to create. A history is still created
            // while that day's count is below _DailyLimit.
            if (histories != null && histories.Count >= _DailyLimit)
                return null;
            else
                return NewHistory(_HistoryType, _StartTime, _DurationMinutes, _Regarding, _Details, _IsPrivate, _AttachmentFilename, _AttachAsShortcut, actfwk.Contacts.GetContactAsContactList(_Contact), null, null, null, _RecordManagerID);
        }


        // ------------------------------------------------------------------------------------------------------------
        // HISTORIES : RETRIEVAL
        // ------------------------------------------------------------------------------------------------------------
        
        public HistoryList GetHistory(Activity _Activity)
        {
            return actfwk.Histories.GetHistories(_Activity);
        }

        /// <summary>
        /// Histories are sorted by start time descending, so callers that scan the list, such as
        /// GetLibraryDocument, meet the newest match first.
        /// </summary>
        public HistoryList GetContactHistories(Contact _Contact, List<HistoryType> _Historytypes = null, string _Regarding = null, DateTime? _FromDate = null, DateTime? _ToDate = null)
        {
            HistorySortCriteria[] historySortCriteria = new HistorySortCriteria[] { new HistorySortCriteria(new HistoryFieldDescriptor(HistoryField.StartTime), ListSortDirection.Descending) };

            List<IFilterCriteria> filters = new List<IFilterCriteria>();
            List<IFilterCriteria> historyTypeFilters = new List<IFilterCriteria>();

            // Each type becomes its own single-ID In criterion; with types A and B the clause
            // reads type in {A} OR type in {B}, so a history of either type passes.
            if (_Historytypes != null && _Historytypes.Count > 0)
            {
                foreach (var historyType in _Historytypes)
                    historyTypeFilters.Add(new InFilterCriteria(new HistoryFieldDescriptor(HistoryField.HistoryType), new int[] { historyType.HistoryTypeId }));
            }

            // The OR clause is added only when at least one type was given; a null or empty list
            // leaves type unfiltered.
            if (historyTypeFilters.Count > 0)
                filters.Add(new FilterClause(historyTypeFilters.ToArray(), FilterClause.LogicalConnector.OR));

            // Null skips the regarding filter, while any non-null string, empty included, adds an
            // exact Equals filter.
            if (_Regarding != null)
                filters.Add(new ComparisonFilterCriteria(new HistoryFieldDescriptor(HistoryField.Regarding), ComparisonFilterCriteria.Operation.Equals, _Regarding));

            // The date filter needs both bounds; a lone _FromDate or _ToDate is dropped.
            if (_FromDate.HasValue && _ToDate.HasValue)
                filters.Add(new DateFilterCriteria(new HistoryFieldDescriptor(HistoryField.StartTime), _FromDate.Value, _ToDate.Value));

            return actfwk.Histories.GetHistories(historySortCriteria, _Contact, filters.ToArray(), false);
        }

        /// <summary>
        /// Unlike the contact version, all filtering sits inside the type check: with a null or
        /// empty type list no query runs and null is returned, whatever regarding or dates were
        /// given.
        /// </summary>
        public HistoryList GetCompanyHistories(Company _Company, AggregationType _AggregationsType, List<HistoryType> _Historytypes = null, string _Regarding = null, DateTime? _FromDate = null, DateTime? _ToDate = null)
        {
            HistorySortCriteria[] historySortCriteria = new HistorySortCriteria[] { new HistorySortCriteria(new HistoryFieldDescriptor(HistoryField.StartTime), ListSortDirection.Descending) };

            if (_Historytypes != null && _Historytypes.Count > 0)
            {
                List<IFilterCriteria> filters = new List<IFilterCriteria>();
                List<IFilterCriteria> historyTypeFilters = new List<IFilterCriteria>();

                foreach (var historyType in _Historytypes)
                {
                    historyTypeFilters.Add(new InFilterCriteria(new HistoryFieldDescriptor(HistoryField.HistoryType), new int[] { historyType.HistoryTypeId }));
                }

                if (historyTypeFilters.Count > 0)
                    filters.Add(new FilterClause(historyTypeFilters.ToArray(), FilterClause.LogicalConnector.OR));

                if (_Regarding != null)
                    filters.Add(new ComparisonFilterCriteria(new HistoryFieldDescriptor(HistoryField.Regarding), ComparisonFilterCriteria.Operation.Equals, _Regarding));

                if (_FromDate.HasValue && _ToDate.HasValue)
                    filters.Add(new DateFilterCriteria(new HistoryFieldDescriptor(HistoryField.StartTime), _FromDate.Value, _ToDate.Value));

                // The aggregation type is passed to the framework along with the company, so the
                // scope of histories gathered is set by the caller.
                return actfwk.Histories.GetHistories(historySortCriteria, _Company, _AggregationsType, filters.ToArray(), false);
            }

            return null;
        }

        /// <summary>
        /// Same shape as GetCompanyHistories: a null or empty type list returns null without
        /// querying, so callers must check for null.
        /// </summary>
        public HistoryList GetGroupHistories(Group _Group, AggregationType _AggregationsType, List<HistoryType> _Historytypes = null, string _Regarding = null, DateTime? _FromDate = null, DateTime? _ToDate = null)
        {
            HistorySortCriteria[] historySortCriteria = new HistorySortCriteria[] { new HistorySortCriteria(new HistoryFieldDescriptor(HistoryField.StartTime), ListSortDirection.Descending) };

            if (_Historytypes != null && _Historytypes.Count > 0)
            {
                List<IFilterCriteria> filters = new List<IFilterCriteria>();
                List<IFilterCriteria> historyTypeFilters = new List<IFilterCriteria>();

                foreach (var historyType in _Historytypes)
                {
                    historyTypeFilters.Add(new InFilterCriteria(new HistoryFieldDescriptor(HistoryField.HistoryType), new int[] { historyType.HistoryTypeId }));
                }

                if (historyTypeFilters.Count > 0)
                    filters.Add(new FilterClause(historyTypeFilters.ToArray(), FilterClause.LogicalConnector.OR));

                if (_Regarding != null)
                    filters.Add(new ComparisonFilterCriteria(new HistoryFieldDescriptor(HistoryField.Regarding), ComparisonFilterCriteria.Operation.Equals, _Regarding));

                if (_FromDate.HasValue && _ToDate.HasValue)
                    filters.Add(new DateFilterCriteria(new HistoryFieldDescriptor(HistoryField.StartTime), _FromDate.Value, _ToDate.Value));

                return actfwk.Histories.GetHistories(historySortCriteria, _Group, _AggregationsType, filters.ToArray(), false);
            }

            return null;
        }

        /// <summary>
        /// Regarding and date filters are applied even when no types are given, and a query always
        /// runs, so this never returns null by itself.
        /// </summary>
        public HistoryList GetOpportunityHistories(Opportunity _Opportunity, AggregationType _AggregationsType, List<HistoryType> _Historytypes = null, string _Regarding = null, DateTime? _FromDate = null, DateTime? _ToDate = null)
        {
            HistorySortCriteria[] historySortCriteria = new HistorySortCriteria[] { new HistorySortCriteria(new HistoryFieldDescriptor(HistoryField.StartTime), ListSortDirection.Descending) };

            List<IFilterCriteria> filters = new List<IFilterCriteria>();

            if (_Historytypes != null && _Historytypes.Count > 0)
            {
                List<IFilterCriteria> historyTypeFilters = new List<IFilterCriteria>();

                foreach (var historyType in _Historytypes)
                {
                    historyTypeFilters.Add(new InFilterCriteria(new HistoryFieldDescriptor(HistoryField.HistoryType), new int[] { historyType.HistoryTypeId }));
                }

                if (historyTypeFilters.Count > 0)
                    filters.Add(new FilterClause(historyTypeFilters.ToArray(), FilterClause.LogicalConnector.OR));
            }

            if (_Regarding != null)
                filters.Add(new ComparisonFilterCriteria(new HistoryFieldDescriptor(HistoryField.Regarding), ComparisonFilterCriteria.Operation.Equals, _Regarding));

            if (_FromDate.HasValue && _ToDate.HasValue)
                filters.Add(new DateFilterCriteria(new HistoryFieldDescriptor(HistoryField.StartTime), _FromDate.Value, _ToDate.Value));

            return actfwk.Histories.GetHistories(historySortCriteria, _Opportunity, filters.ToArray(), false);
        }

        public History getHistory_ByID(Guid _HistoryID)
        {
            // GetHistoryByID is called by name through reflection, which throws when there is no
            // such method; a result that is not a History gives null.
            return Reflection.invokeMethod(act.actfwk.Histories, "GetHistoryByID", new Object[] { _HistoryID }) as History;
        }


        // ------------------------------------------------------------------------------------------------------------
        // HISTORY TYPES
        // ------------------------------------------------------------------------------------------------------------

        public HistoryType libraryDocumentHistoryType
        {
            // Looked up by result name on each access rather than cached, so every read makes a
            // framework call.
            get { return GetHistoryType("Library Document"); }
        }

        /// <summary>
        /// True when any of the three checks matches. For example ID 60 passes the status check,
        /// while ID 3 only counts when the history is linked to at least one opportunity.
        /// </summary>
        public bool isStandardOpportunityHistory(History history)
        {
            if (isOpportunityStatusChange(history) || isOpportunityStageChangeOrNewOpportunity(history) || isOpportunityFieldChange(history))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool isOpportunityFieldChange(History _History)
        {
            // A null or empty opportunity list returns false before the type is read, so ID 3
            // alone is not enough here.
            if (_History.OpportunityList != null && _History.OpportunityList.Count > 0)
            {
                if (_History.HistoryTypeID == 3)
                    return true;
            }

            return false;
        }

        public bool isOpportunityStageChangeOrNewOpportunity(History _History)
        {
            int typeid = _History.HistoryTypeID;

            // ID 59 is also accepted by isNewOpportunity and
            // isOpportunityStatusChangeOrNewOpportunity, so the sets of these checks overlap.
            if (typeid == 61 || typeid == 59)
                return true;
            else
                return false;
        }

        public bool isOpportunityStageChange(History _History)
        {
            int typeid = _History.HistoryTypeID;

            if (typeid == 61)
                return true;
            else
                return false;
        }

        public bool isOpportunityStatusChange(History _History)
        {
            int typeid = _History.HistoryTypeID;

            // Four IDs are accepted; adding or removing one also changes
            // isStandardOpportunityHistory, which calls this.
            if (typeid == 57 || typeid == 58 || typeid == 60 || typeid == 66)
                return true;
            else
                return false;
        }

        public bool isOpportunityStatusChangeOrNewOpportunity(History _History)
        {
            int typeid = _History.HistoryTypeID;

            // The union of isOpportunityStatusChange's IDs and 59.
            if (typeid == 57 || typeid == 58 || typeid == 59 || typeid == 60 || typeid == 66)
                return true;
            else
                return false;
        }

        public bool isNewOpportunity(History _History)
        {
            int typeid = _History.HistoryTypeID;

            if (typeid == 59)
                return true;
            else
                return false;
        }

        public bool isAccessChanged(History _History)
        {
            int typeid = _History.HistoryTypeID;

            if (typeid == 18)
                return true;
            else
                return false;
        }

        // Return the History Type with the result; useful for certain custom fields
        public HistoryType GetHistoryType(string _HistoryResult)
        {
            // Looked up purely by the given result text; the library document helpers all depend
            // on this for "Library Document".
            return actfwk.Histories.GetHistoryType(_HistoryResult);
        }

        public HistoryType GetHistoryType(ActivityType _ActivityType, string _Result)
        {
            // _Result must not be null, since ToLower is called on it; the comparison is
            // case-insensitive and the first matching type wins.
            HistoryType[] historyTypes = actfwk.Histories.GetHistoryTypes(_ActivityType, true, false);

            foreach (var ht in historyTypes)
            {
                if (ht.Name.ToLower() == _Result.ToLower())
                    return ht;
            }

            return null;
        }

        public HistoryType GetDefaultHistoryType(StandardActivityType _StandardType)
        {
            // Resolves the standard type to an ActivityType first; if that yields null the
            // overload below returns null.
            return GetDefaultHistoryType(actfwk.Activities.GetActivityType(_StandardType));
        }

        public HistoryType GetDefaultHistoryType(ActivityType _ActivityType)
        {
            if (_ActivityType == null)
                return null;

            // Returns the first type flagged IsDefault in the framework's order, or null when none
            // is flagged.
            HistoryType[] historyTypes = actfwk.Histories.GetHistoryTypes(_ActivityType, true);

            foreach (var ht in historyTypes)
            {
                if (ht.IsDefault)
                    return ht;
            }

            return null;
        }

        public HistoryType GetCompletedHistoryType(ActivityType _ActivityType)
        {
            if (_ActivityType == null)
                return null;

            // Returns the first type whose clear type is Completed, or null when there is none.
            HistoryType[] historyTypes = actfwk.Histories.GetHistoryTypes(_ActivityType, true);

            foreach (var ht in historyTypes)
            {
                if (ht.ClearType == HistoryClearType.Completed)
                    return ht;
            }

            return null;
        }

        public HistoryType GetNotCompletedHistoryType(ActivityType _ActivityType)
        {
            if (_ActivityType == null)
                return null;

            // Returns the first type whose clear type is NotCompleted, or null when there is none.
            HistoryType[] historyTypes = actfwk.Histories.GetHistoryTypes(_ActivityType, true);

            foreach (var ht in historyTypes)
            {
                if (ht.ClearType == HistoryClearType.NotCompleted)
                    return ht;
            }

            return null;
        }


        // ------------------------------------------------------------------------------------------------------------
        // LIBRARY DOCUMENT HISTORIES
        // ------------------------------------------------------------------------------------------------------------

        public History GetLibraryDocument(Contact _Contact, string _Filename, bool endsWith = false, bool contains = false)
        {
            // Results arrive newest first, so when several documents match, the most recent one is
            // returned.
            HistoryList docs = GetContactHistories(_Contact, new List<HistoryType>() { GetHistoryType("Library Document") });

            if (docs != null && docs.Count > 0)
            {
                // Directories are stripped, so the exact and endsWith checks compare only file
                // names.
                string f = Path.GetFileName(_Filename);

                foreach (History h in docs)
                {
                    // Histories without an attachment or with a blank display name are skipped.
                    if (h.HasAttachment)
                    {
                        if (!string.IsNullOrWhiteSpace(h.AttachmentDisplayName))
                        {
                            if (contains)
                            {
                                // Contains mode is case-insensitive: "docs/Report.PDF" gives
                                // "report" and ".pdf", matching a display name such as "Q1 report
                                // final.pdf". With no extension, ext is empty, EndsWith("") is
                                // true, and any name containing the stem matches.
                                string fn = Path.GetFileNameWithoutExtension(_Filename).ToLower();
                                string ext = Path.GetExtension(_Filename).ToLower();
                                string nm = h.AttachmentDisplayName.ToLower();

                                if (nm.Contains(fn) && nm.EndsWith(ext))
                                    return h;
                            }

                            // Reached when contains mode is off or did not match; this test is
                            // case-sensitive, so endsWith with "report.pdf" matches
                            // "draft-report.pdf" but not "Draft-Report.PDF".
                            if (endsWith ? h.AttachmentDisplayName.EndsWith(f) : (h.AttachmentDisplayName == f))
                                return h;
                        }
                    }
                }
            }

            return null;
        }

        public History GetLibraryDocument(Group _Group, string _Filename, bool endsWith = false, bool contains = false)
        {
            // Same matching rules as the contact overload, but the histories are gathered from the
            // group with aggregation set to All.
            HistoryList docs = GetGroupHistories(_Group, AggregationType.All, new List<HistoryType>() { GetHistoryType("Library Document") });

            if (docs != null && docs.Count > 0)
            {
                string f = Path.GetFileName(_Filename);

                foreach (History h in docs)
                {
                    if (h.HasAttachment)
                    {
                        if (!string.IsNullOrWhiteSpace(h.AttachmentDisplayName))
                        {
                            if (contains)
                            {
                                string fn = Path.GetFileNameWithoutExtension(_Filename).ToLower();
                                string ext = Path.GetExtension(_Filename).ToLower();
                                string nm = h.AttachmentDisplayName.ToLower();

                                if (nm.Contains(fn) && nm.EndsWith(ext))
                                    return h;
                            }

                            if (endsWith ? h.AttachmentDisplayName.EndsWith(f) : (h.AttachmentDisplayName == f))
                                return h;
                        }
                    }
                }
            }

            return null;
        }

        public History GetLibraryDocument(Opportunity _Opportunity, string _Filename, AggregationType _AggregationType = AggregationType.All)
        {
            // Requests only the library document type, so GetOpportunityHistories always runs its
            // query.
            HistoryList docs = GetOpportunityHistories(_Opportunity, _AggregationType, new List<HistoryType>() { GetHistoryType("Library Document") });

            if (docs != null && docs.Count > 0)
            {
                foreach (History h in docs)
                {
                    if (h.HasAttachment)
                    {
                        // Compares AttachmentFileName to the full _Filename exactly and
                        // case-sensitively, with no path stripping and no contains or endsWith
                        // options.
                        if (h.AttachmentFileName == _Filename)
                            return h;
                    }
                }
            }

            return null;
        }

        public HistoryList GetLibraryDocuments(Contact _Contact)
        {
            // A one-element type list is passed, so the helper always filters to library
            // documents.
            return GetContactHistories(_Contact, new List<HistoryType>() { GetHistoryType("Library Document") });
        }

        public HistoryList GetLibraryDocuments(Company _Company, AggregationType _AggregationType = AggregationType.All)
        {
            // The list always has one element, so GetCompanyHistories runs its query instead of
            // returning null.
            return GetCompanyHistories(_Company, _AggregationType, new List<HistoryType>() { GetHistoryType("Library Document") });
        }

        public HistoryList GetLibraryDocuments(Group _Group, AggregationType _AggregationType = AggregationType.All)
        {
            return GetGroupHistories(_Group, _AggregationType, new List<HistoryType>() { GetHistoryType("Library Document") });
        }

        public HistoryList GetLibraryDocuments(Opportunity _Opportunity, AggregationType _AggregationType = AggregationType.All)
        {
            return GetOpportunityHistories(_Opportunity, _AggregationType, new List<HistoryType>() { GetHistoryType("Library Document") });
        }

        public History NewLibraryDocument(Contact _Contact, Company _Company, Group _Group, Opportunity _Opportunity, string _AttachmentFilename, bool _AttachAsShortcut, bool _DeleteFileAfterwards = false, string regarding = "")
        {
            // Each null entity becomes a null list; the rest become one-item lists. The document
            // starts now, with zero duration, not private and empty details.
            History h = NewHistory(
                GetHistoryType("Library Document"), DateTime.Now, 0, regarding, string.Empty, false, _AttachmentFilename, _AttachAsShortcut,
                _Contact == null ? null : actfwk.Contacts.GetContactAsContactList(_Contact),
                _Company == null ? null : actfwk.Companies.GetCompanyAsCompanyList(_Company),
                _Group == null ? null : actfwk.Groups.GetGroupAsGroupList(_Group),
                _Opportunity == null ? null : actfwk.Opportunities.GetOpportunityAsOpportunityList(_Opportunity));

            // The source file is removed only for non-shortcut attachments, after the history
            // exists; any exception from File.Delete is swallowed, so the history is still
            // returned.
            if (_DeleteFileAfterwards && !_AttachAsShortcut)
            {
                try { File.Delete(_AttachmentFilename); }
                catch { }
            }

            return h;
        }

        public History NewLibraryDocument(MutableEntity entity, string attachmentFilename, bool attachAsShortcut = false, bool deleteFileAfterAttaching = false)
        {
            if (entity != null)
            {
                // Exactly one list is filled, chosen by the entity's runtime type; an entity of
                // any other type leaves all four lists null.
                History h = NewHistory(
                    GetHistoryType("Library Document"), DateTime.Now, 0, string.Empty, string.Empty, false, attachmentFilename, attachAsShortcut,
                    (entity is Contact) ? actfwk.Contacts.GetContactAsContactList(entity as Contact) : null,
                    (entity is Company) ? actfwk.Companies.GetCompanyAsCompanyList(entity as Company) : null,
                    (entity is Group) ? actfwk.Groups.GetGroupAsGroupList(entity as Group) : null,
                    (entity is Opportunity) ? actfwk.Opportunities.GetOpportunityAsOpportunityList(entity as Opportunity) : null);

                // As in the overload above, deletion happens only for non-shortcut attachments and
                // its failures are ignored.
                if (deleteFileAfterAttaching && !attachAsShortcut)
                {
                    try { File.Delete(attachmentFilename); }
                    catch { }
                }
                
                return h;
            }

            // A null entity creates nothing and returns null.
            return null;
        }

        public History NewLibraryDocument(MutableEntityList entities, string attachmentFilename, bool attachAsShortcut = false, bool deleteFileAfterAttaching = false)
        {
            if (entities != null)
            {
                // The list's runtime type picks which parameter it fills; the other three stay
                // null.
                History h = NewHistory(
                    GetHistoryType("Library Document"), DateTime.Now, 0, string.Empty, string.Empty, false, attachmentFilename, attachAsShortcut,
                    (entities is ContactList) ? (entities as ContactList) : null,
                    (entities is CompanyList) ? (entities as CompanyList) : null,
                    (entities is GroupList) ? (entities as GroupList) : null,
                    (entities is OpportunityList) ? (entities as OpportunityList) : null);

                if (deleteFileAfterAttaching && !attachAsShortcut)
                {
                    try { File.Delete(attachmentFilename); }
                    catch { }
                }
                
                return h;
            }

            // A null list creates nothing and returns null.
            return null;
        }


        // ------------------------------------------------------------------------------------------------------------
        // HISTORY FIELDS
        // ------------------------------------------------------------------------------------------------------------

        public string GetField_String(History history, string fieldName)
        {
            // An unrecognised or differently cased field name matches no case and returns this
            // empty string.
            string value = String.Empty;
            switch (fieldName)
            {
                case "Activity Type":
                    value = history.HistoryType.ActivityTypeName;
                    break;
                case "Create Date":
                    // Dates and times use the short formats of the current culture, so the text
                    // differs between machines.
                    value = history.CreateDate.ToShortDateString();
                    break;
                case "Details":
                    value = history.Details;
                    break;
                case "Duration":
                    value = history.Duration;
                    break;
                case "Edit Date":
                    value = history.EditDate.ToShortDateString();
                    break;
                case "End Date":
                    value = history.EndTime.ToShortDateString();
                    break;
                case "End Time":
                    value = history.EndTime.ToShortTimeString();
                    break;
                case "Regarding":
                    value = history.Regarding;
                    break;
                case "Record Manager":
                    value = history.ManageUserName;
                    break;
                case "Start Date":
                    value = history.StartTime.ToShortDateString();
                    break;
                case "Start Time":
                    value = history.StartTime.ToShortTimeString();
                    break;
                case "Time and Duration String":
                    // Returns the same Duration value as the "Duration" case.
                    value = history.Duration;
                    break;
                case "Type":
                    value = history.HistoryType.Name;
                    break;
            }

            return value;
        }

    }
}

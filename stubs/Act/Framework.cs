// A stand-in for the Act! SDK, written for this project from src's calls: the framework, its
// logon and the in-memory database behind it. Plain and in memory; only what src uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Act.Framework.Activities;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Database;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Framework.Users;

namespace Act.Framework
{
    public enum RecordType { Company, Contact, ContactRecord = Contact, Group, Opportunity, OpportunityProduct }

    public enum FieldNameType { FullyQualifiedName, Alias }

    public enum LogonTrack { SqlOnly }

    /// <summary>A read-only list of what a query found; the activity, history, note, field and custom entity lists share it.</summary>
    public class ItemList<T> : IEnumerable<T>
    {
        readonly List<T> items;
        internal ItemList(IEnumerable<T> items) { this.items = items.ToList(); }
        public int Count => items.Count;
        public T this[int index] => items[index];
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NotLoggedOnException : Exception
    {
        public NotLoggedOnException() : base("Not logged on to an Act! database") { }
    }

    /// <summary>
    /// The Act! framework: one logon to one in-memory database. Every manager reads and writes
    /// that database.
    /// </summary>
    public class ActFramework
    {
        /// <summary>
        /// Databases here live only in process memory, keyed by name without regard to case, and
        /// are shared by every ActFramework in the process until it ends; the real SDK connects to
        /// a database held on a SQL Server instance.
        /// </summary>
        static readonly Dictionary<string, Store> databases = new Dictionary<string, Store>(StringComparer.OrdinalIgnoreCase);

        internal Store Store { get; private set; }

        public ActFramework() { }

        /// <summary>
        /// In this stub the password and host are ignored, and any user name logs on: a name not
        /// yet in the database is added as an administrator and joined to the sessions. The real
        /// SDK checks the credentials against the database and fails the logon when they are wrong.
        /// </summary>
        public void LogOn(string user, string pwd, string host, string db) => Connect(db, user);

        /// <summary>
        /// The real SDK opens the .pad file to read the server and database it points to; this stub
        /// never reads the file and only uses its name, without the extension, as the database
        /// name.
        /// </summary>
        public void LogOn(string padFile, string user, string pwd) => Connect(Path.GetFileNameWithoutExtension(padFile), user);

        public void LogOn(string user, string pwd, string provider, string host, string db, bool a, bool b, bool c, bool d, bool e, LogonTrack track) => Connect(db, user);

        public void LogOff()
        {
            if (Store != null) Store.Sessions.Remove(CurrentUser);
            Store = null;
            CurrentUser = null;
        }

        void Connect(string database, string userName)
        {
            Store store;
            lock (databases)
            {
                if (!databases.TryGetValue(database ?? "", out store))
                    databases[database ?? ""] = store = new Store(database);
            }
            Store = store;
            CurrentUser = store.UserManager.GetUser(userName) ?? store.UserManager.AddUser(userName, userName, store.RoleManager.Role_Administrator);
            store.Sessions.Add(CurrentUser);
        }

        Store Open { get { if (Store == null) throw new NotLoggedOnException(); return Store; } }

        public bool IsLoggedOn => Store != null;
        public User CurrentUser { get; private set; }
        public ActDatabase ActDatabase => Open.ActDatabase;
        public DatabaseManager Database => Open.DatabaseManager;

        public UserManager Users => Open.UserManager;
        public Roles.RoleManager Roles => Open.RoleManager;
        public ContactManager Contacts => Open.Contacts;
        public CompanyManager Companies => Open.Companies;
        public GroupManager Groups => Open.Groups;
        public OpportunityManager Opportunities => Open.Opportunities;
        public ProductManager Products => Open.Products;
        public StageManager StageManager => Open.StageManager;
        public Phones.PhoneManager PhoneManager => Open.PhoneManager;
        public FieldManager Fields => Open.Fields;
        public Lookups.LookupManager Lookups => Open.Lookups;
        public PickLists.PickListManager PickLists => Open.PickLists;
        public ActivityManager Activities => Open.Activities;
        public ActivitySeries.ActivitySeriesManager ActivitySeries => Open.ActivitySeries;
        public CalendarDelegates.CalendarDelegateManager CalendarDelegates => Open.CalendarDelegates;
        public HistoryManager Histories => Open.Histories;
        public Notes.NoteManager Notes => Open.Notes;
        public SupplementalFiles.SupplementalFileManager SupplementalFileManager => Open.SupplementalFileManager;
    }

    /// <summary>
    /// Everything one database holds: its field schema, records, users and managers.
    /// </summary>
    internal class Store
    {
        public readonly string Name;
        public readonly Schema Schema;
        public readonly List<User> Sessions = new List<User>();

        public readonly ActDatabase ActDatabase;
        public readonly DatabaseManager DatabaseManager;
        public readonly UserManager UserManager;
        public readonly Roles.RoleManager RoleManager = new Roles.RoleManager();
        public readonly ContactManager Contacts;
        public readonly CompanyManager Companies;
        public readonly GroupManager Groups;
        public readonly OpportunityManager Opportunities;
        public readonly ProductManager Products;
        public readonly StageManager StageManager = new StageManager();
        public readonly Phones.PhoneManager PhoneManager;
        public readonly FieldManager Fields;
        public readonly Lookups.LookupManager Lookups;
        public readonly PickLists.PickListManager PickLists;
        public readonly ActivityManager Activities;
        public readonly ActivitySeries.ActivitySeriesManager ActivitySeries;
        public readonly CalendarDelegates.CalendarDelegateManager CalendarDelegates;
        public readonly HistoryManager Histories;
        public readonly Notes.NoteManager Notes;
        public readonly SupplementalFiles.SupplementalFileManager SupplementalFileManager;

        public Store(string name)
        {
            Name = name;
            PickLists = new PickLists.PickListManager();
            Schema = new Schema(this);
            ActDatabase = new ActDatabase(this);
            DatabaseManager = new DatabaseManager(this);
            UserManager = new UserManager(this);
            Contacts = new ContactManager(this);
            Companies = new CompanyManager(this);
            Groups = new GroupManager(this);
            Opportunities = new OpportunityManager(this);
            Products = new ProductManager(this);
            PhoneManager = new Phones.PhoneManager(this);
            Fields = new FieldManager(this);
            Lookups = new Lookups.LookupManager(this);
            Activities = new ActivityManager(this);
            ActivitySeries = new ActivitySeries.ActivitySeriesManager(this);
            CalendarDelegates = new CalendarDelegates.CalendarDelegateManager(this);
            Histories = new HistoryManager(this);
            Notes = new Notes.NoteManager(this);
            SupplementalFileManager = new SupplementalFiles.SupplementalFileManager(this);
        }

        /// <summary>
        /// The records of one type, in the order they were first saved.
        /// </summary>
        public readonly Dictionary<RecordType, List<MutableEntity>> Records = new Dictionary<RecordType, List<MutableEntity>>
        {
            { RecordType.Contact, new List<MutableEntity>() }, { RecordType.Company, new List<MutableEntity>() },
            { RecordType.Group, new List<MutableEntity>() }, { RecordType.Opportunity, new List<MutableEntity>() },
            { RecordType.OpportunityProduct, new List<MutableEntity>() }
        };

        public IEnumerable<T> All<T>(RecordType type) where T : MutableEntity => Records[type].Cast<T>();

        public List<T> ByID<T>(RecordType type, IEnumerable<Guid> ids) where T : MutableEntity
        {
            var result = new List<T>();
            foreach (var id in ids ?? new Guid[0])
            {
                var found = Records[type].FirstOrDefault(r => r.ID == id);
                if (found != null) result.Add((T)found);
            }
            return result;
        }
    }

    /// <summary>
    /// The database behind the framework; its state is read afresh on every call.
    /// </summary>
    public class ActDatabase
    {
        readonly Store store;
        internal ActDatabase(Store store) { this.store = store; }

        public bool IsSubscriber { get; set; }
        public string SchemaVersion { get; set; } = "22.0.0";
        public DatabaseLockType LockType { get; set; } = DatabaseLockType.DatabaseUnlocked;

        public int GetActiveUsersCount() => store.Sessions.Count;
        public SessionUser[] GetSessionUsers() => store.Sessions.Select(u => new SessionUser(u.LoginName)).ToArray();
        public DatabaseLockInformation RetrieveDatabaseLockInfo() => new DatabaseLockInformation(LockType);

        public class SessionUser
        {
            internal SessionUser(string name) { UserName = name; }
            public string UserName { get; }
        }

        public class DatabaseLockInformation
        {
            internal DatabaseLockInformation(DatabaseLockType type) { LockType = type; }
            public DatabaseLockType LockType { get; }
        }

        public enum DatabaseLockType { DatabaseLocked, DatabaseUnlocked, DatabaseLockPending }
    }

    public class DatabaseManager
    {
        readonly Store store;
        internal DatabaseManager(Store store) { this.store = store; }

        /// <summary>
        /// The database can be locked at once when no other session is open on it.
        /// </summary>
        public bool CanILockImmediately() => store.Sessions.Count <= 1;
    }

    // History filters (Histories.GetHistories)
    public interface IFilterCriteria
    {
        bool Matches(History history);
    }

    public class ComparisonFilterCriteria : IFilterCriteria
    {
        readonly HistoryFieldDescriptor field; readonly object value;
        public ComparisonFilterCriteria(HistoryFieldDescriptor field, Operation operation, object value) { this.field = field; this.value = value; }
        public bool Matches(History history) => Equals(field.GetValue(history)?.ToString(), value?.ToString());
        public enum Operation { Equals }
    }

    public class InFilterCriteria : IFilterCriteria
    {
        readonly HistoryFieldDescriptor field; readonly int[] values;
        public InFilterCriteria(HistoryFieldDescriptor field, int[] values) { this.field = field; this.values = values; }
        public bool Matches(History history) => values.Contains(Convert.ToInt32(field.GetValue(history)));
    }

    public class DateFilterCriteria : IFilterCriteria
    {
        readonly HistoryFieldDescriptor field; readonly DateTime from, to;
        public DateFilterCriteria(HistoryFieldDescriptor field, DateTime from, DateTime to) { this.field = field; this.from = from; this.to = to; }
        public bool Matches(History history)
        {
            var value = (DateTime)field.GetValue(history);
            return value >= from && value <= to;
        }
    }

    public class FilterClause : IFilterCriteria
    {
        readonly IFilterCriteria[] criteria; readonly LogicalConnector connector;
        public FilterClause(IFilterCriteria[] criteria, LogicalConnector connector) { this.criteria = criteria; this.connector = connector; }
        public bool Matches(History history) => connector == LogicalConnector.OR ? criteria.Any(c => c.Matches(history)) : criteria.All(c => c.Matches(history));
        public enum LogicalConnector { OR, AND }
    }
}

// Namespaces that src imports and takes no type from: each holds one placeholder type.
namespace Act.Framework.Access { public class AccessPlaceholder { } }
namespace Act.Framework.Accessors { public class AccessorsPlaceholder { } }
namespace Act.Framework.Authorizations { public class AuthorizationsPlaceholder { } }
namespace Act.Framework.ActivityTypes { public class ActivityTypesPlaceholder { } }
namespace Act.Framework.ChangeTracking { public class ChangeTrackingPlaceholder { } }
namespace Act.Framework.ComponentModel { public class ComponentModelPlaceholder { } }
namespace Act.Framework.DataModel { public class DataModelPlaceholder { } }
namespace Act.Framework.Documents { public class DocumentsPlaceholder { } }
namespace Act.Framework.Entities { public class EntitiesPlaceholder { } }
namespace Act.Framework.Extensibility { public class ExtensibilityPlaceholder { } }
namespace Act.Framework.QueryDefinition { public class QueryDefinitionPlaceholder { } }
namespace Act.Framework.Security { public class SecurityPlaceholder { } }
namespace Act.Framework.SupplementalFields { public class SupplementalFieldsPlaceholder { } }
namespace Act.Framework.SyncData { public class SyncDataPlaceholder { } }
namespace Act.UI.Components { public class ComponentsPlaceholder { } }
namespace Act.UI.Edit { public class EditPlaceholder { } }
namespace Act.UI.MainUI { public class MainUIPlaceholder { } }
namespace Act.UI.Notification { public class NotificationPlaceholder { } }

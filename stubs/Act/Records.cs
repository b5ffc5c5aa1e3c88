// A stand-in for the Act! SDK, written for this project from src's calls: contacts, companies,
// groups, lookups and sorting, users, roles, teams, pick lists and phone numbers. Plain and in
// memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Act.Framework.Activities;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Database;
using Act.Framework.Groups;
using Act.Framework.Lookups;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Framework.PickLists;
using Act.Framework.Roles;
using Act.Framework.Teams;
using Act.Framework.Users;
using Act.Shared.Collections;

namespace Act.Framework.Contacts
{
    public class Contact : MutableEntity
    {
        internal Contact(Store store) : base(store, RecordType.Contact) { }

        public string FullName { get { return (string)Get("Contact"); } set { Set("Contact", value); } }

        /// <summary>A new full name also sets the first and last names from it.</summary>
        internal override void Stored(MutableEntityFieldDescriptor field)
        {
            if (field.DisplayName != "Contact") return;
            var parts = (FullName ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Set("First Name", parts.Length > 1 ? parts[0] : null);
            Set("Last Name", parts.Length > 0 ? parts[parts.Length - 1] : null);
        }
        public string FirstName => (string)Get("First Name");
        public string LastName => (string)Get("Last Name");
        public Guid CompanyID { get; private set; }
        public AccessType AccessType { get; set; } = AccessType.Public;
        internal Accessor[] Accessors = new Accessor[0];

        public void SetCompanyLink(Company company)
        {
            CompanyID = company == null ? Guid.Empty : company.ID;
            Set("Company", company?.Name);
        }

        public bool IsLimitedAccess() => AccessType == AccessType.Limited;
    }

    public class ContactFieldDescriptor : MutableEntityFieldDescriptor { internal ContactFieldDescriptor() { } }

    public class ContactList : MutableEntityList<Contact> { internal ContactList(IEnumerable<Contact> items) : base(items) { } }

    public class ContactManager
    {
        readonly Store store;
        internal ContactManager(Store store) { this.store = store; }

        public Contact CreateContact() => new Contact(store);
        public ContactList GetContacts(SortCriteria[] sort) => new ContactList(Sorter.Sort(store.All<Contact>(RecordType.Contact), sort));
        public ContactList GetContactsByID(SortCriteria[] sort, Guid[] ids) => new ContactList(Sorter.Sort(store.ByID<Contact>(RecordType.Contact, ids), sort));
        public ContactList GetContactAsContactList(Contact contact) => new ContactList(contact == null ? new Contact[0] : new[] { contact });
        public ContactList GetContactsUsers(SortCriteria[] sort) => new ContactList(Sorter.Sort(store.UserManager.Users.Select(u => u.Contact), sort));
        public Company GetLinkedCompany(Contact contact) => store.ByID<Company>(RecordType.Company, new[] { contact.CompanyID }).FirstOrDefault();

        public ContactFieldDescriptor GetContactFieldDescriptor(string name) => store.Schema.Lookup<ContactFieldDescriptor>(RecordType.Contact, name);
        public ContactFieldDescriptor GetContactFieldDescriptor(string name, bool qualified) => store.Schema.Lookup<ContactFieldDescriptor>(RecordType.Contact, name, qualified ? FieldNameType.FullyQualifiedName : FieldNameType.Alias);
        public ContactFieldDescriptor GetContactFieldDescriptor(string name, FieldNameType nameType) => store.Schema.Lookup<ContactFieldDescriptor>(RecordType.Contact, name, nameType);
        public ContactFieldDescriptor[] GetContactFieldDescriptors() => store.Schema.Fields<ContactFieldDescriptor>(RecordType.Contact);
        public ContactFieldDescriptor[] GetContactFieldDescriptors(FieldDataType[] types) => store.Schema.Fields<ContactFieldDescriptor>(RecordType.Contact, types);
        public ContactFieldDescriptor[] GetPrimaryFieldDescriptors() => store.Schema.Primary<ContactFieldDescriptor>(RecordType.Contact);
        /// <summary>The fields of a contact that are not primary.</summary>
        public ContactFieldDescriptor[] GetSecondaryContactFieldDescriptors() => GetContactFieldDescriptors().Where(f => !f.Definition.IsPrimary).ToArray();

        /// <summary>One accessor per user, then one per team.</summary>
        public Accessor[] GetAccessors() => store.UserManager.Users.Select(u => new Accessor(Accessor.AccessorKind.User, u.DisplayName, u.ID))
            .Concat(store.UserManager.Teams.Select(t => new Accessor(Accessor.AccessorKind.Team, t.Name, t.ID))).ToArray();
        public Accessor[] GetAccessors(Guid[] userIds) => GetAccessors().Where(a => userIds.Contains(a.ID)).ToArray();
        public void SetAccessors(Contact contact, Accessor[] accessors) => contact.Accessors = accessors;
    }
}

namespace Act.Framework.Companies
{
    public class Company : MutableEntity
    {
        internal Company(Store store) : base(store, RecordType.Company) { }
        public string Name { get { return (string)Get("Company"); } set { Set("Company", value); } }
    }

    public class CompanyFieldDescriptor : MutableEntityFieldDescriptor { internal CompanyFieldDescriptor() { } }

    public class CompanyList : MutableEntityList<Company> { internal CompanyList(IEnumerable<Company> items) : base(items) { } }

    public class CompanyManager
    {
        readonly Store store;
        internal CompanyManager(Store store) { this.store = store; }

        public Company CreateCompany() => new Company(store);
        public CompanyList GetCompanies(SortCriteria[] sort) => new CompanyList(Sorter.Sort(store.All<Company>(RecordType.Company), sort));
        public CompanyList GetCompaniesByID(SortCriteria[] sort, Guid[] ids) => new CompanyList(Sorter.Sort(store.ByID<Company>(RecordType.Company, ids), sort));
        public CompanyList GetCompanyAsCompanyList(Company company) => new CompanyList(company == null ? new Company[0] : new[] { company });

        public CompanyFieldDescriptor GetCompanyFieldDescriptor(string name) => store.Schema.Lookup<CompanyFieldDescriptor>(RecordType.Company, name);
        public CompanyFieldDescriptor GetCompanyFieldDescriptor(string name, FieldNameType nameType) => store.Schema.Lookup<CompanyFieldDescriptor>(RecordType.Company, name, nameType);
        public CompanyFieldDescriptor[] GetCompanyFieldDescriptors() => store.Schema.Fields<CompanyFieldDescriptor>(RecordType.Company);
        public CompanyFieldDescriptor[] GetCompanyFieldDescriptors(FieldDataType[] types) => store.Schema.Fields<CompanyFieldDescriptor>(RecordType.Company, types);
        public CompanyFieldDescriptor[] GetPrimaryFieldDescriptors() => store.Schema.Primary<CompanyFieldDescriptor>(RecordType.Company);
    }
}

namespace Act.Framework.Groups
{
    public class Group : MutableEntity
    {
        internal Group(Store store) : base(store, RecordType.Group) { }
        public string Name { get { return (string)Get("Group Name"); } set { Set("Group Name", value); } }
    }

    public class GroupFieldDescriptor : MutableEntityFieldDescriptor { internal GroupFieldDescriptor() { } }

    public class GroupList : MutableEntityList<Group> { internal GroupList(IEnumerable<Group> items) : base(items) { } }

    public class GroupManager
    {
        readonly Store store;
        internal GroupManager(Store store) { this.store = store; }

        public Group CreateGroup() => new Group(store);
        public GroupList GetGroupsByID(SortCriteria[] sort, Guid[] ids) => new GroupList(Sorter.Sort(store.ByID<Group>(RecordType.Group, ids), sort));
        public GroupList GetGroupAsGroupList(Group group) => new GroupList(group == null ? new Group[0] : new[] { group });

        public GroupFieldDescriptor GetGroupFieldDescriptor(string name) => store.Schema.Lookup<GroupFieldDescriptor>(RecordType.Group, name);
        public GroupFieldDescriptor GetGroupFieldDescriptor(string name, FieldNameType nameType) => store.Schema.Lookup<GroupFieldDescriptor>(RecordType.Group, name, nameType);
        public GroupFieldDescriptor[] GetGroupFieldDescriptors() => store.Schema.Fields<GroupFieldDescriptor>(RecordType.Group);
        public GroupFieldDescriptor[] GetGroupFieldDescriptors(FieldDataType[] types) => store.Schema.Fields<GroupFieldDescriptor>(RecordType.Group, types);
        public GroupFieldDescriptor[] GetPrimaryFieldDescriptors() => store.Schema.Primary<GroupFieldDescriptor>(RecordType.Group);
    }
}

namespace Act.Shared.Collections
{
    public class SortCriteria
    {
        public SortCriteria(MutableEntityFieldDescriptor field, ListSortDirection direction) { Field = field; Direction = direction; }
        public MutableEntityFieldDescriptor Field { get; }
        public ListSortDirection Direction { get; }
    }
}

namespace Act.Framework
{
    internal static class Sorter
    {
        /// <summary>A stable sort by each criterion in turn; empty values sort first.</summary>
        public static List<T> Sort<T>(IEnumerable<T> items, SortCriteria[] sort) where T : MutableEntity
        {
            var list = items.ToList();
            if (sort == null || sort.Length == 0) return list;
            IOrderedEnumerable<T> ordered = null;
            foreach (var s in sort)
            {
                Func<T, object> key = r => s.Field.GetValue(r);
                bool desc = s.Direction == ListSortDirection.Descending;
                ordered = ordered == null
                    ? (desc ? list.OrderByDescending(key, Values.Comparer) : list.OrderBy(key, Values.Comparer))
                    : (desc ? ordered.ThenByDescending(key, Values.Comparer) : ordered.ThenBy(key, Values.Comparer));
            }
            return ordered.ToList();
        }
    }

    internal static class Values
    {
        public static readonly IComparer<object> Comparer = Comparer<object>.Create(Compare);

        static int Compare(object a, object b)
        {
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            if (a.GetType() == b.GetType() && a is IComparable) return ((IComparable)a).CompareTo(b);
            return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>A lookup value as the field's type: dates as "dd/MM/yyyy hh:mmtt" or in the current culture.</summary>
        public static object Parse(object value, MutableEntityFieldDescriptor field)
        {
            if (value == null || !(value is string)) return value;
            var text = (string)value;
            switch (field.ACTFieldType)
            {
                case FieldDataType.Date:
                case FieldDataType.DateTime:
                case FieldDataType.DateIncremental:
                    DateTime date;
                    if (DateTime.TryParseExact(text, "dd/MM/yyyy hh:mmtt", CultureInfo.CurrentCulture, DateTimeStyles.None, out date)
                        || DateTime.TryParse(text, out date)) return date;
                    break;
                case FieldDataType.Integer:
                case FieldDataType.DecimalNumber:
                case FieldDataType.CurrencyAmount:
                    decimal number;
                    if (decimal.TryParse(text, out number)) return number;
                    break;
            }
            return text;
        }
    }
}

namespace Act.Framework.Lookups
{
    public class CriteriaColumn
    {
        internal CriteriaColumn(MutableEntityFieldDescriptor field) { Field = field; }
        public MutableEntityFieldDescriptor Field { get; }
    }

    public enum LogicalOperator { Or, Nothing, And, End }

    public enum OperatorEnum { Equals, Equal, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual, ooContain, ooAfterOrOn, ooBeforeOrOn }

    /// <summary>
    /// One condition of a lookup. Its LogicalOperator joins it to the next condition; the last
    /// condition's operator is not read.
    /// </summary>
    public class Criteria
    {
        readonly CriteriaColumn column; readonly OperatorEnum op; readonly object value;

        public Criteria(LogicalOperator logicalOperator, int openParens, int closeParens, CriteriaColumn column, OperatorEnum op, object value)
        {
            LogicalOperator = logicalOperator;
            this.column = column;
            this.op = op;
            this.value = value;
        }

        public LogicalOperator LogicalOperator { get; set; }

        internal bool Matches(MutableEntity record)
        {
            var field = column.Field;
            var actual = field.GetValue(record);
            var wanted = Values.Parse(value, field);
            if (actual is DateTime && wanted is DateTime)
            {
                var a = (DateTime)actual; var w = (DateTime)wanted;
                switch (op)
                {
                    case OperatorEnum.Equals:
                    case OperatorEnum.Equal:
                    case OperatorEnum.ooContain: return a.Date == w.Date;
                    case OperatorEnum.ooAfterOrOn: return a.Date >= w.Date;
                    case OperatorEnum.ooBeforeOrOn: return a.Date <= w.Date;
                }
            }
            if ((actual is int || actual is decimal) && (wanted is int || wanted is decimal))
            {
                actual = Convert.ToDecimal(actual);
                wanted = Convert.ToDecimal(wanted);
            }
            string text = actual?.ToString() ?? "", wantedText = wanted?.ToString() ?? "";
            int compare = actual == null ? -1 : Values.Comparer.Compare(actual, wanted);
            switch (op)
            {
                case OperatorEnum.ooContain: return text.IndexOf(wantedText, StringComparison.CurrentCultureIgnoreCase) >= 0;
                case OperatorEnum.Equals:
                case OperatorEnum.Equal: return actual is decimal ? compare == 0 : text.Equals(wantedText, StringComparison.CurrentCultureIgnoreCase);
                case OperatorEnum.GreaterThan: return actual != null && compare > 0;
                case OperatorEnum.GreaterThanOrEqual:
                case OperatorEnum.ooAfterOrOn: return actual != null && compare >= 0;
                case OperatorEnum.LessThan: return actual != null && compare < 0;
                default: return actual != null && compare <= 0;
            }
        }

        /// <summary>The conditions joined left to right, each by the operator of the one before it.</summary>
        internal static bool MatchAll(Criteria[] criteria, MutableEntity record)
        {
            bool result = criteria[0].Matches(record);
            for (int i = 1; i < criteria.Length; i++)
                result = criteria[i - 1].LogicalOperator == LogicalOperator.Or ? result || criteria[i].Matches(record) : result && criteria[i].Matches(record);
            return result;
        }
    }

    public class ContactLookup
    {
        readonly List<Contact> found;
        internal ContactLookup(List<Contact> found) { this.found = found; }
        public ContactList GetContacts(SortCriteria[] sort) => new ContactList(Sorter.Sort(found, sort));
    }

    public class CompanyLookup
    {
        readonly List<Company> found;
        internal CompanyLookup(List<Company> found) { this.found = found; }
        public CompanyList GetCompanies(SortCriteria[] sort) => new CompanyList(Sorter.Sort(found, sort));
    }

    /// <summary>Lookups keep the stored records that satisfy their criteria.</summary>
    public class LookupManager
    {
        readonly Store store;
        internal LookupManager(Store store) { this.store = store; }

        public CriteriaColumn GetCriteriaColumn(MutableEntityFieldDescriptor field) => field == null ? null : new CriteriaColumn(field);

        public ContactLookup LookupContactsReplace(Criteria[] criteria) => LookupContactsReplace(criteria, true, true);

        public ContactLookup LookupContactsReplace(Criteria[] criteria, bool replace, bool includeUsers)
        {
            var users = store.UserManager.Users.Select(u => u.Contact).ToList();
            return new ContactLookup(store.All<Contact>(RecordType.Contact).Where(c => (includeUsers || !users.Contains(c)) && Criteria.MatchAll(criteria, c)).ToList());
        }

        public CompanyLookup LookupCompaniesReplace(string value, OperatorEnum op, CompanyFieldDescriptor field) =>
            LookupCompaniesReplace(new[] { new Criteria(LogicalOperator.End, 0, 0, GetCriteriaColumn(field), op, value) });

        public CompanyLookup LookupCompaniesReplace(Criteria[] criteria) =>
            new CompanyLookup(store.All<Company>(RecordType.Company).Where(c => Criteria.MatchAll(criteria, c)).ToList());

        public OpportunityView LookupOpportunitiesReplace(Criteria[] criteria) =>
            new OpportunityView(store.All<Opportunity>(RecordType.Opportunity).Where(o => Criteria.MatchAll(criteria, o)).ToList());
    }
}

namespace Act.Framework.Roles
{
    public class Role
    {
        internal Role(int id, string name) { RoleID = id; Name = name; }
        public int RoleID { get; }
        public string Name { get; }
    }

    public class RoleManager
    {
        public Role Role_Administrator { get; } = new Role(1, "Administrator");
        public Role Role_Manager { get; } = new Role(2, "Manager");
        public Role Role_Standard { get; } = new Role(3, "Standard");
    }
}

namespace Act.Framework.Teams
{
    public class Team
    {
        internal Team(string name) { Name = name; }
        public Guid ID { get; } = Guid.NewGuid();
        public string Name { get; }
    }
}

namespace Act.Framework.Users
{
    public class User
    {
        internal User(string loginName, string displayName, Role role, Contact contact)
        {
            LoginName = loginName;
            DisplayName = displayName;
            Role = role;
            Contact = contact;
        }
        public Guid ID { get; } = Guid.NewGuid();
        public string LoginName { get; }
        public string DisplayName { get; }
        public Role Role { get; }
        /// <summary>The user's own contact record ("My Record").</summary>
        public Contact Contact { get; }
        public override string ToString() => DisplayName;
    }

    public class UserManager
    {
        readonly Store store;
        internal UserManager(Store store) { this.store = store; }

        public List<User> Users { get; } = new List<User>();
        public List<Team> Teams { get; } = new List<Team>();

        public User GetUser(Guid id) => Users.FirstOrDefault(u => u.ID == id);
        /// <summary>By login name, ignoring case; null when there is none.</summary>
        public User GetUser(string loginName) => Users.FirstOrDefault(u => u.LoginName.Equals(loginName, StringComparison.OrdinalIgnoreCase));

        /// <summary>Adds a user with its own contact record, as an administrator does in Act!.</summary>
        public User AddUser(string loginName, string displayName, Role role)
        {
            var contact = store.Contacts.CreateContact();
            contact.FullName = displayName;
            var user = new User(loginName, displayName, role, contact);
            Users.Add(user);
            contact.SetRecordManager(user);
            contact.Update();
            return user;
        }

        public Team AddTeam(string name)
        {
            var team = new Team(name);
            Teams.Add(team);
            return team;
        }
    }
}

namespace Act.Framework.PickLists
{
    public class PickListItem
    {
        public PickListItem(object value, string description) { Value = value; Description = description; }
        public object Value { get; }
        public string Description { get; }
        public override string ToString() => Value.ToString();
    }

    public class PickListItemCollection : IEnumerable<PickListItem>
    {
        readonly List<PickListItem> items = new List<PickListItem>();
        public int Count => items.Count;
        public void Add(PickListItem item) => items.Add(item);
        public PickListItem FindByStringValue(string value, bool ignoreCase) =>
            items.FirstOrDefault(i => string.Equals(i.Value.ToString(), value, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
        public IEnumerator<PickListItem> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PickList
    {
        internal PickList(string name, string description) { Name = name; Description = description; }
        public string Name { get; }
        public string Description { get; }
        public PickListItemCollection Items { get; } = new PickListItemCollection();
    }

    public class PickListBindingInfo
    {
        internal PickListBindingInfo(bool limitToList) { IsLimitToList = limitToList; }
        public bool IsLimitToList { get; }
    }

    public interface IPickListControlSupport
    {
        PickListBindingInfo GetPickListBindingInfo(MutableEntityFieldDescriptor field);
    }

    public class PickListManager : IPickListControlSupport
    {
        readonly List<PickList> lists = new List<PickList>();

        /// <summary>By name, ignoring case; null when there is none.</summary>
        public PickList GetPickList(string name) => lists.FirstOrDefault(l => l.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

        /// <summary>The field's pick list; null when it has none.</summary>
        public PickList GetPickList(MutableEntityFieldDescriptor field) => (field?.Attributes[typeof(PickListAttribute)] as PickListAttribute)?.PickList;

        public PickList CreatePickList(string name, string description)
        {
            if (GetPickList(name) != null) throw new InvalidOperationException("A pick list named " + name + " already exists");
            var list = new PickList(name, description);
            lists.Add(list);
            return list;
        }

        public PickListBindingInfo GetPickListBindingInfo(MutableEntityFieldDescriptor field) =>
            new PickListBindingInfo((field.Attributes[typeof(PickListAttribute)] as PickListAttribute)?.LimitToList ?? false);
    }
}

namespace Act.Framework.Phones
{
    /// <summary>A phone format: each '#' takes one digit.</summary>
    public class Mask
    {
        public Mask() { Format = ""; }
        internal Mask(string format) { Format = format; }
        public string Format { get; }
    }

    public class PhoneNumber
    {
        public PhoneNumber(string number, string raw, Mask mask, int countryCode)
        {
            Number = new string((number ?? "").Where(char.IsDigit).ToArray());
            RawNumber = raw;
            Mask = mask;
            CountryCode = countryCode;
        }

        public string Number { get; }
        public string RawNumber { get; }
        public Mask Mask { get; }
        public int CountryCode { get; }

        /// <summary>The digits laid out by the mask; digits beyond the mask follow at the end.</summary>
        public string FormattedNumber
        {
            get
            {
                var format = Mask?.Format ?? "";
                if (format.Length == 0 || Number.Length == 0) return Number;
                var sb = new StringBuilder();
                int d = 0;
                foreach (char c in format)
                {
                    if (d >= Number.Length) break;
                    sb.Append(c == '#' ? Number[d++] : c);
                }
                return (sb + Number.Substring(d)).Trim();
            }
        }

        public override string ToString() => FormattedNumber;
    }

    /// <summary>A phone field of a record type, reading and writing PhoneNumber values.</summary>
    public class PhoneNumberFieldDescriptor
    {
        readonly MutableEntityFieldDescriptor field; readonly PhoneManager manager;
        internal PhoneNumberFieldDescriptor(MutableEntityFieldDescriptor field, PhoneManager manager) { this.field = field; this.manager = manager; }

        public object GetValue(MutableEntity entity)
        {
            var text = field.GetValue(entity) as string;
            if (text == null) return null;
            var country = manager.CountryNameFromEntity(entity);
            if (string.IsNullOrEmpty(country)) country = "Australia";
            return new PhoneNumber(text, text, manager.GetDefaultMask(country, true), manager.GetCountryCodeFromCountry(country));
        }

        public void SetValue(MutableEntity entity, object value) => field.SetValue(entity, value?.ToString());
    }

    public class PhoneManager
    {
        readonly Store store;
        internal PhoneManager(Store store) { this.store = store; }

        static readonly (string Country, int Code, string Mask)[] countries =
        {
            ("Australia", 61, "(##) #### ####"), ("New Zealand", 64, "(##) ###-####"),
            ("United Kingdom", 44, "#### ### ####"), ("United States", 1, "(###) ###-####")
        };

        public PhoneNumberFieldDescriptor GetPhoneNumberFieldDescriptor(string tableDotColumn)
        {
            foreach (RecordType type in new[] { RecordType.Contact, RecordType.Company, RecordType.Group, RecordType.Opportunity, RecordType.OpportunityProduct })
            {
                var field = store.Schema.Lookup<MutableEntityFieldDescriptor>(type, tableDotColumn, FieldNameType.FullyQualifiedName);
                if (field != null) return field.ACTFieldType == FieldDataType.PhoneNumber ? new PhoneNumberFieldDescriptor(field, this) : null;
            }
            return null;
        }

        /// <summary>The record's Country field; "" when it has none.</summary>
        public string CountryNameFromEntity(MutableEntity entity)
        {
            var field = store.Schema.Find(entity.RecordType, "Country");
            return field == null ? "" : (field.GetValue(entity) as string ?? "");
        }

        public int GetCountryCodeFromCountry(string country) => countries.FirstOrDefault(c => c.Country.Equals(country, StringComparison.OrdinalIgnoreCase)).Code;
        public string GetCountryFromCountryCode(int code) => countries.FirstOrDefault(c => c.Code == code).Country;
        public Mask GetDefaultMask(string country, bool withAreaCode) =>
            new Mask(countries.FirstOrDefault(c => c.Country.Equals(country, StringComparison.OrdinalIgnoreCase)).Mask ?? "");
    }
}

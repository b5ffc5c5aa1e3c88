// A stand-in for the Act! SDK, written for this project from src's calls: field types, field
// descriptors, records and the field schema of each record type. Plain and in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.CustomEntities;
using Act.Framework.Database;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Framework.PickLists;
using Act.Framework.Users;

namespace Act.Framework.Database
{
    /// <summary>
    /// One enum for every name src uses. Names that mean one kind of field share a value, so a
    /// field described in one part of src is recognised in another.
    /// </summary>
    public enum FieldDataType
    {
        Date = 1,
        DateTime = 2, Timestamp = DateTime,
        DateIncremental = 3,
        Time = 4,
        TimeAmount = 5,
        Boolean = 6, Booleans = Boolean,
        Integer = 7, Int = Integer,
        Autonumber = 8,
        ID = 9,
        DecimalNumber = 10, Decimal = DecimalNumber, Float = DecimalNumber,
        CurrencyAmount = 11, Money = CurrencyAmount, DecimalCurrency = CurrencyAmount,
        Text = 12,
        String = 13,
        LongText = 14, TextMemo = LongText,
        WideMemo = 15,
        RightTrimmedString = 16,
        CharacterTiny = 17, CharacterSmall = 18, CharacterShort = 19, CharacterMedium = 20, CharacterLarge = 21,
        XMLData = 22,
        PickList = 23, List = PickList,
        Multi_Select_Picklist = 24, MultiValue = Multi_Select_Picklist,
        URLField = 25, WebLink = URLField,
        Email = 26,
        State = 27,
        PhoneNumber = 28, Phone = PhoneNumber, TelephoneNumber = PhoneNumber
    }

    public enum FieldProperty { Size, DefaultValue, Mask, PickList, Precision }

    public class DBFieldDescriptor
    {
        public string TableName { get; internal set; }
        public string ColumnName { get; internal set; }
        public string DisplayName { get; internal set; }
        public string Alias { get; internal set; }
        /// <summary>The qualified name, TABLE.COLUMN.</summary>
        public string Name => TableName + "." + ColumnName;
        public override string ToString() => DisplayName;
    }

    /// <summary>
    /// The definition of a field, as Fields.GetFields lists it and Fields.Save adds it.
    /// </summary>
    public class FieldDescriptor
    {
        public FieldDescriptor(string name, string alias, RecordType recordType, FieldDataType type)
        {
            Name = name;
            Alias = alias;
            RecordType = recordType;
            FieldType = type;
            ColumnName = new string(name.ToUpperInvariant().Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
        }

        public string Name { get; }
        public string Alias { get; }
        public RecordType RecordType { get; }
        public FieldDataType FieldType { get; }
        public string ColumnName { get; internal set; }
        public Guid VirtualTypeID { get; internal set; }
        public bool AllowEmpty { get; set; } = true;
        public bool IsPrimary { get; set; }
        public bool IsTracked { get; set; }
        public bool IsReadOnly { get; set; }
        public FieldAttributes Attributes { get; } = new FieldAttributes();
    }

    public class FieldAttributes
    {
        readonly Dictionary<FieldProperty, object> values = new Dictionary<FieldProperty, object>();
        public object this[FieldProperty property]
        {
            get { object v; return values.TryGetValue(property, out v) ? v : null; }
            set { values[property] = value; }
        }
    }

    public class FieldDescriptorCollection : ItemList<FieldDescriptor> { internal FieldDescriptorCollection(IEnumerable<FieldDescriptor> items) : base(items) { } }

    /// <summary>An address block; its fields carry its ID as their VirtualTypeID.</summary>
    public class AddressTemplate
    {
        public AddressTemplate(Guid id) { ID = id; }
        public Guid ID { get; }
    }

    public class LengthAttribute : Attribute { public LengthAttribute(int length) { Length = length; } public int Length { get; } }
    public class DefaultValueAttribute : Attribute { public DefaultValueAttribute(object value) { Value = value; } public object Value { get; } }
    public class MaskAttribute : Attribute { public MaskAttribute(string mask) { Mask = mask; } public string Mask { get; } }
    public class DecimalPrecisionAttribute : Attribute
    {
        public DecimalPrecisionAttribute(int left, int right) { Left = left; Right = right; }
        public int Left { get; }
        public int Right { get; }
    }
    public class StringSizeAttribute : Attribute { public StringSizeAttribute(int size) { Size = size; } public int Size { get; } }

    public class PickListAttribute : Attribute
    {
        public PickListAttribute(PickList pickList, bool limitToList, bool multiSelect, bool allowEditing, bool sorted)
        {
            PickList = pickList;
            LimitToList = limitToList;
            MultiSelect = multiSelect;
        }
        public PickList PickList { get; }
        public bool LimitToList { get; }
        public bool MultiSelect { get; }
    }

    /// <summary>The database's field definitions.</summary>
    public class FieldManager
    {
        readonly Store store;
        internal FieldManager(Store store) { this.store = store; }

        public FieldDescriptorCollection GetFields(RecordType recordType) => new FieldDescriptorCollection(store.Schema.Fields(recordType).Select(f => f.Definition));

        /// <summary>Adds a custom field to its record type.</summary>
        public void Save(FieldDescriptor field)
        {
            if (store.Schema.Fields(field.RecordType).Any(f => f.DisplayName.Equals(field.Name, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException("A field named " + field.Name + " already exists");
            store.Schema.Add(field);
        }
    }
}

namespace Act.Framework.MutableEntities
{
    /// <summary>A record: a value per field descriptor, saved by Update.</summary>
    public class MutableEntity
    {
        internal readonly Store Store;
        internal readonly RecordType RecordType;
        internal readonly Dictionary<MutableEntityFieldDescriptor, object> Values = new Dictionary<MutableEntityFieldDescriptor, object>();

        internal MutableEntity(Store store, RecordType recordType)
        {
            Store = store;
            RecordType = recordType;
            ID = Guid.NewGuid();
        }

        public Guid ID { get; }
        public FieldCollection Fields { get; } = new FieldCollection();
        public User RecordManager { get; private set; }

        internal MutableEntityFieldDescriptor Field(string displayName) => Store.Schema.Find(RecordType, displayName);
        internal object Get(string displayName) { object v; return Values.TryGetValue(Field(displayName), out v) ? v : null; }
        internal void Set(string displayName, object value) => Field(displayName).Store(this, value);

        /// <summary>Called after a field's value is stored, before FieldChanged is raised.</summary>
        internal virtual void Stored(MutableEntityFieldDescriptor field) { }

        public void SetRecordManager(User user)
        {
            RecordManager = user;
            Set("Record Manager", user.DisplayName);
        }

        /// <summary>Saves the record: a new one is stored, and Create Date / Edit Date are kept.</summary>
        public virtual void Update()
        {
            var records = Store.Records[RecordType];
            var now = DateTime.Now;
            if (!records.Contains(this))
            {
                records.Add(this);
                Set("Create Date", now);
                if (RecordManager == null && Store.Sessions.Count > 0) SetRecordManager(Store.Sessions.Last());
            }
            Set("Edit Date", now);
        }

        public class FieldCollection
        {
            public delegate void FieldChangedHandler(string fieldName);
            public event FieldChangedHandler FieldChanged;
            internal void OnFieldChanged(string fieldName) => FieldChanged?.Invoke(fieldName);
        }
    }

    public class MutableEntityList : IList
    {
        internal readonly List<MutableEntity> Items;
        internal MutableEntityList(IEnumerable<MutableEntity> items) { Items = items.ToList(); }

        public int Count => Items.Count;
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
        object IList.this[int index] { get => Items[index]; set => throw new NotSupportedException(); }
        bool IList.IsReadOnly => true;
        bool IList.IsFixedSize => true;
        object ICollection.SyncRoot => Items;
        bool ICollection.IsSynchronized => false;
        int IList.Add(object value) => throw new NotSupportedException();
        void IList.Clear() => throw new NotSupportedException();
        bool IList.Contains(object value) => Items.Contains(value);
        int IList.IndexOf(object value) => Items.IndexOf(value as MutableEntity);
        void IList.Insert(int index, object value) => throw new NotSupportedException();
        void IList.Remove(object value) => throw new NotSupportedException();
        void IList.RemoveAt(int index) => throw new NotSupportedException();
        void ICollection.CopyTo(Array array, int index) => ((ICollection)Items).CopyTo(array, index);
    }

    /// <summary>A typed list of records, read-only.</summary>
    public class MutableEntityList<T> : MutableEntityList, IEnumerable<T> where T : MutableEntity
    {
        internal MutableEntityList(IEnumerable<T> items) : base(items) { }
        public T this[int index] => (T)Items[index];
        public bool Contains(T item) => Items.Contains(item);
        public new IEnumerator<T> GetEnumerator() => Items.Cast<T>().GetEnumerator();
    }

    /// <summary>A field of a record type. GetValue and SetValue read and write a record's value.</summary>
    public class MutableEntityFieldDescriptor : DBFieldDescriptor
    {
        internal FieldDescriptor Definition;
        internal RecordType RecordType;

        public FieldDataType ACTFieldType { get; internal set; }
        public bool IsReadOnly { get; internal set; }
        public System.ComponentModel.AttributeCollection Attributes { get; internal set; }

        public object GetValue(object entity)
        {
            object value;
            return ((MutableEntity)entity).Values.TryGetValue(this, out value) ? value : null;
        }

        /// <summary>"" or null clears the value; other values are stored as the field's type.</summary>
        public void SetValue(object entity, object value)
        {
            if (IsReadOnly) throw new InvalidOperationException(DisplayName + " is read-only");
            Store((MutableEntity)entity, value);
        }

        internal void Store(MutableEntity entity, object value)
        {
            if (value == null || value is DBNull || (value is string && (string)value == ""))
                entity.Values.Remove(this);
            else
                entity.Values[this] = Convert(value);
            entity.Stored(this);
            entity.Fields.OnFieldChanged(Name);
        }

        object Convert(object value)
        {
            switch (ACTFieldType)
            {
                case FieldDataType.Date:
                case FieldDataType.DateTime:
                case FieldDataType.DateIncremental:
                case FieldDataType.Time:
                case FieldDataType.TimeAmount:
                    return value is DateTime ? value : System.DateTime.Parse(value.ToString());
                case FieldDataType.Integer:
                case FieldDataType.Autonumber:
                    return System.Convert.ToInt32(value);
                case FieldDataType.DecimalNumber:
                case FieldDataType.CurrencyAmount:
                    return System.Convert.ToDecimal(value);
                case FieldDataType.Boolean:
                    return value is bool ? value : bool.Parse(value.ToString());
                case FieldDataType.XMLData:
                    return value;
                default:
                    return value.ToString();
            }
        }
    }

    public enum AccessType { Public, Private, Limited }

    public class Accessor
    {
        internal Accessor(AccessorKind type, string name, Guid id) { AccessorType = type; Name = name; ID = id; }
        public static Accessor Empty { get; } = new Accessor(AccessorKind.None, "", Guid.Empty);
        public AccessorKind AccessorType { get; }
        public string Name { get; }
        public Guid ID { get; }
        public enum AccessorKind { None, User, Team }
    }

    public class AllowEmptyFieldAttribute : Attribute
    {
        public AllowEmptyFieldAttribute(bool allowEmpty) { AllowEmpty = allowEmpty; }
        public bool AllowEmpty { get; }
    }

    public class DefaultFieldValueAttribute : Attribute
    {
        public DefaultFieldValueAttribute(object value) { DefaultValue = value; }
        public object DefaultValue { get; }
    }
}

namespace Act.Framework
{
    /// <summary>
    /// The fields of each record type: the standard ones every database has, and the custom ones
    /// added with Fields.Save. One descriptor instance per field.
    /// </summary>
    internal class Schema
    {
        readonly Store store;
        readonly Dictionary<RecordType, List<MutableEntityFieldDescriptor>> fields = new Dictionary<RecordType, List<MutableEntityFieldDescriptor>>();
        static readonly Guid BusinessAddress = new Guid("6b2cf0d0-65c3-4d6d-9e55-0d4e3c1b8a01");

        static readonly Dictionary<RecordType, string> tables = new Dictionary<RecordType, string>
        {
            { RecordType.Contact, "TBL_CONTACT" }, { RecordType.Company, "TBL_COMPANY" }, { RecordType.Group, "TBL_GROUP" },
            { RecordType.Opportunity, "TBL_OPPORTUNITY" }, { RecordType.OpportunityProduct, "TBL_OPPORTUNITY_PRODUCT" }
        };

        public Schema(Store store)
        {
            this.store = store;
            foreach (var type in tables.Keys) fields[type] = new List<MutableEntityFieldDescriptor>();

            var states = store.PickLists.CreatePickList("States", "States and territories");
            foreach (var s in new[] { "ACT", "Australian Capital Territory", "NSW", "New South Wales", "NT", "Northern Territory", "QLD", "Queensland", "SA", "South Australia", "TAS", "Tasmania", "VIC", "Victoria", "WA", "Western Australia" }.Select((v, i) => new { v, i }).GroupBy(x => x.i / 2))
                states.Items.Add(new PickListItem(s.First().v, s.Last().v));
            var status = store.PickLists.CreatePickList("ID/Status", "");
            foreach (var s in new[] { "Customer", "Prospect", "Supplier", "Vendor" }) status.Items.Add(new PickListItem(s, ""));
            var industry = store.PickLists.CreatePickList("Industry", "");
            foreach (var s in new[] { "Finance", "Manufacturing", "Retail", "Services" }) industry.Items.Add(new PickListItem(s, ""));
            var interests = store.PickLists.CreatePickList("Interests", "");
            foreach (var s in new[] { "Gold", "Silver", "Bronze" }) interests.Items.Add(new PickListItem(s, ""));

            foreach (var type in new[] { RecordType.Contact, RecordType.Company, RecordType.Group, RecordType.Opportunity, RecordType.OpportunityProduct })
            {
                Seed(type, "Create Date", FieldDataType.DateTime, readOnly: true);
                Seed(type, "Edit Date", FieldDataType.DateTime, readOnly: true);
                Seed(type, "Record Manager", FieldDataType.Text, readOnly: true);
            }
            foreach (var type in new[] { RecordType.Contact, RecordType.Company })
            {
                foreach (var part in new[] { "Address 1", "Address 2", "Address 3", "City", "Postcode", "Country" })
                    Seed(type, part, FieldDataType.Text).Definition.VirtualTypeID = BusinessAddress;
                Seed(type, "State", FieldDataType.Text, pickList: states).Definition.VirtualTypeID = BusinessAddress;
                Seed(type, "Phone", FieldDataType.PhoneNumber);
                Seed(type, "Web Site", FieldDataType.URLField);
            }

            Seed(RecordType.Contact, "Contact", FieldDataType.Text, "FULLNAME", primary: true);
            Seed(RecordType.Contact, "First Name", FieldDataType.Text, "FIRSTNAME");
            Seed(RecordType.Contact, "Last Name", FieldDataType.Text, "LASTNAME");
            Seed(RecordType.Contact, "Company", FieldDataType.Text, "COMPANYNAME");
            Seed(RecordType.Contact, "E-mail", FieldDataType.Email, "BUSINESS_EMAIL");
            Seed(RecordType.Contact, "Title", FieldDataType.CharacterShort, size: 32);
            Seed(RecordType.Contact, "Mobile Phone", FieldDataType.PhoneNumber);
            Seed(RecordType.Contact, "ID/Status", FieldDataType.PickList, "ID_STATUS", pickList: status);
            Seed(RecordType.Contact, "Interests", FieldDataType.Multi_Select_Picklist, pickList: interests);
            Seed(RecordType.Contact, "Birth Date", FieldDataType.Date);
            Seed(RecordType.Contact, "Children", FieldDataType.Integer);
            Seed(RecordType.Contact, "Credit Limit", FieldDataType.DecimalNumber);
            Seed(RecordType.Contact, "Do Not Call", FieldDataType.Boolean);

            Seed(RecordType.Company, "Company", FieldDataType.Text, "NAME", primary: true);
            Seed(RecordType.Company, "Industry", FieldDataType.PickList, pickList: industry);
            Seed(RecordType.Company, "Annual Revenue", FieldDataType.CurrencyAmount);
            Seed(RecordType.Company, "Number of Employees", FieldDataType.Integer);

            Seed(RecordType.Group, "Group Name", FieldDataType.Text, "NAME", primary: true);
            Seed(RecordType.Group, "Description", FieldDataType.Text);
            Seed(RecordType.Group, "Review Date", FieldDataType.Date);

            Seed(RecordType.Opportunity, "Opportunity Name", FieldDataType.Text, "NAME", primary: true);
            Seed(RecordType.Opportunity, "Stage", FieldDataType.Text, readOnly: true);
            Seed(RecordType.Opportunity, "Status", FieldDataType.Text, readOnly: true);
            Seed(RecordType.Opportunity, "Total", FieldDataType.CurrencyAmount);
            Seed(RecordType.Opportunity, "Probability", FieldDataType.Integer);
            Seed(RecordType.Opportunity, "Estimated Close Date", FieldDataType.Date);
            for (int i = 1; i <= 8; i++) Seed(RecordType.Opportunity, "User " + i, FieldDataType.Text, "USER" + i);

            Seed(RecordType.OpportunityProduct, "Name", FieldDataType.String, primary: true, size: 128);
            Seed(RecordType.OpportunityProduct, "Item Number", FieldDataType.String, "ITEMNUMBER", size: 64);
            Seed(RecordType.OpportunityProduct, "Cost", FieldDataType.DecimalCurrency);
            Seed(RecordType.OpportunityProduct, "Price", FieldDataType.DecimalCurrency);
            Seed(RecordType.OpportunityProduct, "Quantity", FieldDataType.Decimal);
            Seed(RecordType.OpportunityProduct, "Discount", FieldDataType.Decimal);
            Seed(RecordType.OpportunityProduct, "Discount Price", FieldDataType.DecimalCurrency, "DISCOUNTPRICE", readOnly: true);
            Seed(RecordType.OpportunityProduct, "Total", FieldDataType.DecimalCurrency, readOnly: true);
        }

        MutableEntityFieldDescriptor Seed(RecordType type, string name, FieldDataType dataType, string column = null, bool readOnly = false, bool primary = false, int size = 0, PickList pickList = null)
        {
            var def = new FieldDescriptor(name, name.Replace(" ", ""), type, dataType) { IsReadOnly = readOnly, IsPrimary = primary };
            if (column != null) def.ColumnName = column;
            if (size > 0) def.Attributes[FieldProperty.Size] = new LengthAttribute(size);
            if (pickList != null) def.Attributes[FieldProperty.PickList] = new PickListAttribute(pickList, false, dataType == FieldDataType.Multi_Select_Picklist, true, false);
            return Add(def);
        }

        public MutableEntityFieldDescriptor Add(FieldDescriptor def)
        {
            MutableEntityFieldDescriptor fd;
            switch (def.RecordType)
            {
                case RecordType.Contact: fd = new ContactFieldDescriptor(); break;
                case RecordType.Company: fd = new CompanyFieldDescriptor(); break;
                case RecordType.Group: fd = new GroupFieldDescriptor(); break;
                case RecordType.OpportunityProduct: fd = new CustomEntityFieldDescriptor(); break;
                default: fd = new OpportunityFieldDescriptor(); break;
            }
            fd.Definition = def;
            fd.RecordType = def.RecordType;
            fd.TableName = tables[def.RecordType];
            fd.ColumnName = def.ColumnName;
            fd.DisplayName = def.Name;
            fd.Alias = def.Alias;
            fd.ACTFieldType = def.FieldType;
            fd.IsReadOnly = def.IsReadOnly;

            var attributes = new List<Attribute> { new AllowEmptyFieldAttribute(def.AllowEmpty) };
            var length = def.Attributes[FieldProperty.Size] as LengthAttribute;
            if (def.FieldType >= FieldDataType.CharacterTiny && def.FieldType <= FieldDataType.CharacterLarge)
                attributes.Add(new StringSizeAttribute(length != null ? length.Length : 255));
            else if (length != null)
                attributes.Add(new StringSizeAttribute(length.Length));
            var defaultValue = def.Attributes[FieldProperty.DefaultValue] as Database.DefaultValueAttribute;
            if (defaultValue != null) attributes.Add(new DefaultFieldValueAttribute(defaultValue.Value));
            var pickList = def.Attributes[FieldProperty.PickList] as PickListAttribute;
            if (pickList != null) attributes.Add(pickList);
            fd.Attributes = new System.ComponentModel.AttributeCollection(attributes.ToArray());

            fields[def.RecordType].Add(fd);
            return fd;
        }

        public IEnumerable<MutableEntityFieldDescriptor> Fields(RecordType type) => fields[type];

        public T[] Fields<T>(RecordType type) where T : MutableEntityFieldDescriptor => fields[type].Cast<T>().ToArray();

        public T[] Fields<T>(RecordType type, FieldDataType[] types) where T : MutableEntityFieldDescriptor => fields[type].Where(f => types.Contains(f.ACTFieldType)).Cast<T>().ToArray();

        public T[] Primary<T>(RecordType type) where T : MutableEntityFieldDescriptor => fields[type].Where(f => f.Definition.IsPrimary).Cast<T>().ToArray();

        /// <summary>By display name, ignoring case; null when the type has no such field.</summary>
        public MutableEntityFieldDescriptor Find(RecordType type, string displayName) =>
            fields[type].FirstOrDefault(f => f.DisplayName.Equals(displayName, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// By qualified name (TABLE.COLUMN) or alias, as FieldNameType says; with no type given,
        /// by qualified name, alias or display name. Null when nothing matches.
        /// </summary>
        public T Lookup<T>(RecordType type, string name, FieldNameType? nameType = null) where T : MutableEntityFieldDescriptor
        {
            if (name == null) return null;
            Func<MutableEntityFieldDescriptor, bool> byName = f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase);
            Func<MutableEntityFieldDescriptor, bool> byAlias = f => f.Alias.Equals(name, StringComparison.OrdinalIgnoreCase)
                || (type == RecordType.Contact && ("Contact." + f.Alias).Equals(name, StringComparison.OrdinalIgnoreCase));
            var list = fields[type];
            if (nameType == FieldNameType.FullyQualifiedName) return (T)list.FirstOrDefault(byName);
            if (nameType == FieldNameType.Alias) return (T)list.FirstOrDefault(byAlias);
            return (T)(list.FirstOrDefault(byName) ?? list.FirstOrDefault(byAlias) ?? Find(type, name));
        }
    }
}

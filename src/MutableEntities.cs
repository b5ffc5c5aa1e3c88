/*
 * Reads, converts, writes and defines fields on mutable entities: companies, contacts, groups,
 * opportunities and opportunity products. Almost every operation first turns a field name into a
 * descriptor through getFieldDescriptor. That method tries a qualified-name or alias lookup, then
 * falls back to matching display names, and throws when neither finds the field. Typed getters
 * build on getField or getField_StringN and turn empty or unconvertible values into fallbacks such
 * as false, DateTime.MinValue, 0, null or an empty string. setField converts an incoming object
 * according to the descriptor's data type before storing it, and its IfDifferent and IfBlank
 * variants compare string forms first. The recordType set by the constructor is shared state used
 * by the name-only overloads and by the field-creation methods; the one-argument constructor
 * leaves it at its default value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Act;
using Act.Shared.Collections;
using Act.Shared;
using Act.Framework;
using Act.Framework.Documents;
using Act.Framework.Users;
using Act.Framework.Teams;
using Act.Framework.Contacts;
using Act.Framework.Companies;
using Act.Framework.Opportunities;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Framework.Phones;
using Act.Framework.PickLists;
using Act.Framework.Activities;
using Act.Framework.ActivityTypes;
using Act.Framework.Security;
using Act.Framework.Database;
using System.Xml.Serialization;
using Act.UI.Core;

namespace IxviVex
{
    /// <summary>
    /// Each instance is tied to one library object and optionally one record type. Overloads that
    /// take an entity and a name resolve the field either from the entity's runtime type or from
    /// recordType, and this differs from method to method.
    /// </summary>
    public class MutableEntities
    {
        /// <summary>
        /// Library object used for picklists, users, date, time and phone parsing and formatting.
        /// </summary>
        internal ActLibrary ac;
        /// <summary>
        /// Copied from ac.actfwk once at construction, so reassigning ac.actfwk later does not
        /// change this reference.
        /// </summary>
        internal ActFramework actfwk;

        /// <summary>
        /// Only the constructors assign this. It picks the record type for name-only lookups, the
        /// field-descriptor lists and the new field definitions.
        /// </summary>
        public RecordType recordType { get; private set; }

        /// <summary>
        /// Checked by getField_Bool only after bool.TryParse fails, which already accepts any
        /// casing of true and false. List.Contains is case-sensitive, so a mixed casing such as
        /// "yEs" is not treated as true.
        /// </summary>
        List<string> TrueValues = new List<string> {"yes","Yes","YES","true","True","TRUE","1" };

        #region Constructors

        /// <summary>
        /// recordType keeps its default value here, so name-only overloads resolve against that
        /// default type.
        /// </summary>
        public MutableEntities(ActLibrary actlibrary)
        {
            ac = actlibrary;
            actfwk = ac.actfwk;
        }

        /// <summary>
        /// Use this constructor when name-only overloads or the addField methods must target a
        /// specific record type.
        /// </summary>
        public MutableEntities(ActLibrary actlibrary, RecordType rt)
        {
            ac = actlibrary;
            actfwk = ac.actfwk;
            recordType = rt;
        }

        #endregion

        #region Lookup Criteria

        /// <summary>
        /// Resolves the name against recordType, so an unknown name throws from getFieldDescriptor
        /// before the lookup is reached.
        /// </summary>
        public Act.Framework.Lookups.CriteriaColumn GetCriteriaColumn(string fieldName)
        {
            return GetCriteriaColumn(getFieldDescriptor(fieldName));
        }

        public Act.Framework.Lookups.CriteriaColumn GetCriteriaColumn(MutableEntityFieldDescriptor field)
        {
            return actfwk.Lookups.GetCriteriaColumn(field);
        }

        #endregion

        #region Field Descriptor functions


        /// <summary>
        /// Builds a sorted list of display names for recordType, skipping descriptors whose display
        /// name is null or whitespace. The sort uses the default string comparer, so the order
        /// follows the current culture.
        /// </summary>
        public List<string> GetFieldNames()
        {
            MutableEntityFieldDescriptor[] fds = getFieldDescriptors(recordType);
            List<string> sl = new List<string>();
            foreach (MutableEntityFieldDescriptor fd in fds)
            {
                if (!String.IsNullOrWhiteSpace(fd.DisplayName)) sl.Add(fd.DisplayName);
            }
            if (sl.Count > 0) sl.Sort();            
            return sl;
        }
        /// <summary>
        /// Returns the FieldDescriptor for a field from its field name
        /// (Handles fields that might be aliased).
        /// </summary>
        public MutableEntityFieldDescriptor getFieldDescriptor(MutableEntity ExampleRecord, string fieldName)
        {
            // The entity's runtime type picks the record type, so this overload works for all five
            // types whatever recordType this instance holds. A null entity, or any other entity
            // type, throws an Exception whose message includes "NULL" or the type name.
            if (ExampleRecord is Company) {
                return getFieldDescriptor(RecordType.Company, fieldName);
            }
            else if (ExampleRecord is Contact) {
                return getFieldDescriptor(RecordType.Contact, fieldName);
            }
            else if (ExampleRecord is Group)
            {
                return getFieldDescriptor(RecordType.Group, fieldName);
            }
            else if (ExampleRecord is Opportunity)
            {
                return getFieldDescriptor(RecordType.Opportunity, fieldName);
            }
            else if (ExampleRecord is OpportunityProduct)
            {
                return getFieldDescriptor(RecordType.OpportunityProduct, fieldName);
            }
            else
                throw new Exception("Invalid " + (ExampleRecord == null ? "NULL" : ExampleRecord.GetType().ToString()) + " Field Name: " + fieldName);
        }
        /// <summary>
        /// Returns the FieldDescriptor for a field from its field name
        /// (Handles fields that might be aliased).
        /// </summary>
        public MutableEntityFieldDescriptor getFieldDescriptor(string recordTypeName, string fieldName)
        {
            // The record type name is mapped by GetRecordType, so unrecognised names silently
            // resolve against Contact.
            RecordType rt = GetRecordType(recordTypeName);
            return getFieldDescriptor(rt, fieldName);
        }
        /// <summary>
        /// Matching is exact and case-sensitive. Any other text falls to Contact, including
        /// "contact", "OpportunityProduct" and null, since a null string in a switch reaches
        /// default.
        /// </summary>
        public RecordType GetRecordType(string recordTypeName)
        {
            switch (recordTypeName)
            {
                case "Company":
                    return RecordType.Company;
                case "Group":
                    return RecordType.Group;
                case "Opportunity":
                    return RecordType.Opportunity;
                default:
                    return RecordType.Contact;
            }
        }
        /// <summary>
        /// Returns the FieldDescriptor for a field from its field name
        /// (Handles fields that might be aliased).
        /// </summary>
        public MutableEntityFieldDescriptor getFieldDescriptor(RecordType rt, string fieldName)
        {
            // A name counts as fully qualified only when it contains a dot and its second
            // character is uppercase. For example "TBL_X.NAME" has 'B' second and takes the
            // qualified path, while "Contact.Company" has 'o' second and takes the alias path.
            bool foundDot = fieldName.IndexOf(".") > -1 && char.IsUpper(fieldName[1]);
            MutableEntityFieldDescriptor fd = null;

            // Lookup exceptions are swallowed on purpose, so a failed qualified or alias lookup
            // falls through to the display-name scan below instead of aborting.
            try
            {
                switch (rt)
                {
                    case RecordType.Company:
                        if (foundDot)
                            fd = actfwk.Companies.GetCompanyFieldDescriptor(fieldName, FieldNameType.FullyQualifiedName);
                        else
                            fd = actfwk.Companies.GetCompanyFieldDescriptor(fieldName, FieldNameType.Alias);
                        break;
                    case RecordType.Contact:
                        // Only contacts prefix the alias with "Contact.", so "First Name" is
                        // looked up as "Contact.First Name". The other record types pass the name
                        // unchanged.
                        if (foundDot)
                            fd = actfwk.Contacts.GetContactFieldDescriptor(fieldName, FieldNameType.FullyQualifiedName);
                        else
                            fd = actfwk.Contacts.GetContactFieldDescriptor("Contact." + fieldName, FieldNameType.Alias);
                        break;
                    case RecordType.Group:
                        if (foundDot)
                            fd = actfwk.Groups.GetGroupFieldDescriptor(fieldName, FieldNameType.FullyQualifiedName);
                        else
                            fd = actfwk.Groups.GetGroupFieldDescriptor(fieldName, FieldNameType.Alias);
                         break;
                    case RecordType.Opportunity:
                        if (foundDot)
                            fd = actfwk.Opportunities.GetOpportunityFieldDescriptor(fieldName, FieldNameType.FullyQualifiedName);
                        else
                            fd = actfwk.Opportunities.GetOpportunityFieldDescriptor(fieldName, FieldNameType.Alias);
                        break;
                    case RecordType.OpportunityProduct:
                        if (foundDot)
                            fd = actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptor(fieldName, FieldNameType.FullyQualifiedName);
                        else
                            fd = actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptor(fieldName, FieldNameType.Alias);
                        break;
                }                
            }
            catch (Exception)
            {

            }

            // Fallback when the direct lookup found nothing or threw. The first non-null
            // descriptor whose display name equals fieldName, compared case-insensitively with the
            // invariant culture, is returned. Otherwise an Exception is thrown, so this method
            // never returns null.
            if (fd != null)
                return fd;
            else
            {
                // getFieldDescriptors returns null for record types outside the five supported
                // ones, and that case is reported as a NullReferenceException.
                MutableEntityFieldDescriptor[] fds = getFieldDescriptors(rt);
                if (fds == null)
                    throw new NullReferenceException("Unable to retrieve field descriptor list");
                else
                {
                    foreach (MutableEntityFieldDescriptor x in fds)
                    {
                        if (x != null)
                        {
                            if (fieldName.Equals(x.DisplayName, StringComparison.InvariantCultureIgnoreCase))
                                return x;
                        }
                    }
                }
                throw new Exception(string.Format("Invalid {0} Field Name: {1}", recordType, fieldName));
            }
        }
        /// <summary>
        /// Returns the FieldDescriptor for a field from its field name
        /// (Handles fields that might be aliased).
        /// </summary>
        public MutableEntityFieldDescriptor getFieldDescriptor(string fieldName)
        {
            // Resolves through the instance's recordType, not the entity, so it suits instances
            // built with the two-argument constructor.
            return getFieldDescriptor(recordType, fieldName);
        }
        public PhoneNumberFieldDescriptor getPhoneNumberFieldDescriptor(MutableEntityFieldDescriptor fd)
        {
            // The phone descriptor key is the table name and the column name joined by a dot; for
            // example table "T" and column "C" give "T.C".
            return ac.actfwk.PhoneManager.GetPhoneNumberFieldDescriptor(string.Format("{0}.{1}", fd.TableName, fd.ColumnName));            
        }
        /// <summary>
        /// Collects the fields of recordType whose VirtualTypeID equals the template's ID. Each
        /// descriptor is checked inside its own try, so one descriptor that throws is skipped
        /// rather than ending the scan.
        /// </summary>
        public FieldDescriptor[] getAddressFields(AddressTemplate addressTemplate)
        {
            List<FieldDescriptor> v = new List<FieldDescriptor>();
            FieldDescriptorCollection fdc = ac.actfwk.Fields.GetFields(recordType);
        
            foreach (FieldDescriptor fd in fdc)
            {
                try
                {
                    if (fd.ColumnName.EndsWith("_LATITUDE")) { }
                     
                    if (fd.VirtualTypeID == addressTemplate.ID)
                    {
                        v.Add(fd);
                    }
                }
                catch { }
            }
            return v.ToArray();
        }
        /// <summary>
        /// Same scan as the overload above, but over the given entity type instead of recordType.
        /// </summary>
        public FieldDescriptor[] getAddressFields(RecordType entityType, AddressTemplate addressTemplate)
        {
            List<FieldDescriptor> v = new List<FieldDescriptor>();
            FieldDescriptorCollection fdc = ac.actfwk.Fields.GetFields(entityType);
  
            foreach (FieldDescriptor fd in fdc)
            {
                try
                {
                    if (fd.ColumnName.EndsWith("_LATITUDE")) { }

                    if (fd.VirtualTypeID == addressTemplate.ID ) 
                    {
                        v.Add(fd);
                    }
                }
                catch { }
            }
            return v.ToArray();
        }        
        /// <summary>
        /// Gives the full descriptor array for a record type, or null for any type outside the five
        /// cases. Callers such as the display-name fallback depend on that null to detect
        /// unsupported types.
        /// </summary>
        private MutableEntityFieldDescriptor[] getFieldDescriptors(RecordType type)
        {
            switch (type)
            {
                case RecordType.Company:
                    return actfwk.Companies.GetCompanyFieldDescriptors();
                case RecordType.Contact:
                    return actfwk.Contacts.GetContactFieldDescriptors();
                case RecordType.Group:
                    return actfwk.Groups.GetGroupFieldDescriptors();
                case RecordType.Opportunity:
                    return actfwk.Opportunities.GetMutableEntityFieldDescriptors();
                case RecordType.OpportunityProduct:
                    return actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptors();
                default:
                    return null;
            }
        }
        /// <summary>
        /// Filters by the given data types for recordType. Unsupported record types return null
        /// instead of an empty array.
        /// </summary>
        public MutableEntityFieldDescriptor[] getFieldDescriptors(FieldDataType[] fieldDataTypes)
        {
            switch (recordType)
            {
                case RecordType.Company:
                    return actfwk.Companies.GetCompanyFieldDescriptors(fieldDataTypes);
                case RecordType.Contact:
                    return actfwk.Contacts.GetContactFieldDescriptors(fieldDataTypes);
                case RecordType.Group:
                    return actfwk.Groups.GetGroupFieldDescriptors(fieldDataTypes);
                case RecordType.Opportunity:
                    return actfwk.Opportunities.GetOpportunityFieldDescriptors(fieldDataTypes);
                case RecordType.OpportunityProduct:
                    return actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptors(fieldDataTypes);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Primary descriptors for recordType, or null for an unsupported type.
        /// check_AllPrimaryFieldsHaveValues iterates this result directly.
        /// </summary>
        public MutableEntityFieldDescriptor[] GetPrimaryFieldDescriptors()
        {
            switch (recordType)
            {
                case RecordType.Company:
                    return actfwk.Companies.GetPrimaryFieldDescriptors();
                    
                case RecordType.Contact:
                    return actfwk.Contacts.GetPrimaryFieldDescriptors();
                    
                case RecordType.Group:
                    return actfwk.Groups.GetPrimaryFieldDescriptors();
                    
                case RecordType.Opportunity:
                    return actfwk.Opportunities.GetPrimaryFieldDescriptors();
                    
                case RecordType.OpportunityProduct:
                    return actfwk.Products.OpportunityProductManager.GetPrimaryFieldDescriptors();
                    
                default:
                    return null;
            }
        }
        /// <summary>
        /// Always searches contact fields, whatever recordType is. It returns the first descriptor
        /// whose column name starts with the given text, ignoring case. An empty string matches the
        /// first descriptor, and no match throws an Exception.
        /// </summary>
        public ContactFieldDescriptor getFieldDescriptor_ColumnName_StartsWith(string columnName)
        {
            
            MutableEntityFieldDescriptor[] fds = getFieldDescriptors(RecordType.Contact);
            // The foreach casts every element to ContactFieldDescriptor, which relies on the
            // contact list holding only that type.
            foreach (ContactFieldDescriptor x in fds)
            {
                if (x.ColumnName.StartsWith(columnName, StringComparison.InvariantCultureIgnoreCase))
                    return x;
            }
            throw new Exception(string.Format("Invalid column name: {0}", columnName));
        }
        /// <summary>
        /// Test if the field exists and does not through an exception if the field is invalid
        /// </summary>
        public bool FieldExists(string fieldName)
        {
            // getFieldDescriptor either returns a descriptor or throws, so in practice this is
            // true exactly when resolution does not throw.
            try
            {
                return getFieldDescriptor(fieldName) != null;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Get Field Functions

        /// <summary>
        /// No null checks here; the descriptor reads the value straight from the entity.
        /// </summary>
        public object getField(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            return fd.GetValue(entity);
        }
        
        /// <summary>
        /// Resolves the field from the entity's runtime type, so the result does not depend on
        /// recordType.
        /// </summary>
        public object getField(MutableEntity entity, string fieldName)
        {            
            MutableEntityFieldDescriptor fd = getFieldDescriptor(entity, fieldName);            
            return fd.GetValue(entity);
        }

        public bool getField_Bool(MutableEntity entity, string fieldName)
        {
            return getField_Bool(entity, getFieldDescriptor(entity, fieldName));
        }

        /// <summary>
        /// Conversion rules: null or DBNull gives false. A bool is returned as is. A string is
        /// parsed by bool.TryParse and then checked against TrueValues. An int or decimal is true
        /// only when above zero. Any other type gives false. For example "Yes" gives true, "y"
        /// gives false and -1 gives false.
        /// </summary>
        public bool getField_Bool(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            if (fd != null && entity != null)
            {
                object obj = getField(entity, fd);
                if (obj != System.DBNull.Value && obj != null)
                {
                    if (obj is Boolean)
                        return (bool)obj;
                    else if (obj is string)
                    {
                        bool boolVal;
                        if (bool.TryParse(obj.ToString(), out boolVal)) return boolVal;

                        if (TrueValues.Contains((string)obj)) return true;
                    }
                    else if( obj is int)
                        return (int)obj > 0;
                    else if( obj is decimal)
                        return (decimal)obj > 0.0m;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps the boolean to caller-chosen text, for example "Y" or "N"; the field is resolved
        /// from the entity's type.
        /// </summary>
        public string getField_Bool(MutableEntity entity, string fieldName, string trueValue, string falseValue)
        {
            return getField_Bool(entity, fieldName) ? trueValue : falseValue;
        }

        public string getField_Bool(MutableEntity entity, MutableEntityFieldDescriptor fd, string trueValue, string falseValue)
        {
            return getField_Bool(entity, fd) ? trueValue : falseValue;
        }

        /// <summary>
        /// Unlike the bool overloads, this one resolves the name against recordType rather than the
        /// entity's type.
        /// </summary>
        public DateTime getField_DateTime(MutableEntity entity, string fieldName)
        {
            return getField_DateTime(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Returns a stored DateTime, or a string parsed with the current culture. Anything else,
        /// including null, DBNull and unparseable text, yields DateTime.MinValue as the "no value"
        /// marker.
        /// </summary>
        public DateTime getField_DateTime(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            if (fd != null && entity != null)
            {
                object obj = getField(entity, fd);
                if (obj != System.DBNull.Value && obj != null)
                {
                    if (obj is System.DateTime)
                        return (DateTime)obj;
                    else if (obj.GetType() == typeof(string))
                    {
                        DateTime dateVal;
                        if (DateTime.TryParse(obj.ToString(), out dateVal))
                            return dateVal;
                    }
                }
            }
            return System.DateTime.MinValue;
        }

        public DateTime? getField_DateTimeN(MutableEntity entity, string fieldName)
        {
            return getField_DateTimeN(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Turns the MinValue marker into null, so a stored DateTime.MinValue can't be told apart
        /// from an empty field.
        /// </summary>
        public DateTime? getField_DateTimeN(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            DateTime dt = getField_DateTime(entity, fd);
            if (dt == DateTime.MinValue)
                return null;
            else
                return dt;
        }

        public decimal getField_Decimal(MutableEntity entity, string fieldName)
        {
            return getField_Decimal(entity, getFieldDescriptor(entity, fieldName));
        }

        /// <summary>
        /// A missing or unconvertible value becomes 0, so an empty field and a stored zero look
        /// alike to callers.
        /// </summary>
        public decimal getField_Decimal(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            decimal? dec = getField_DecimalN(entity, fd);
            if (dec != null)
                return (decimal)dec;
            else
                return 0;
        }

        public decimal? getField_DecimalN(MutableEntity entity, string fieldName)
        {
            MutableEntityFieldDescriptor fd = getFieldDescriptor(entity, fieldName);
            return getField_DecimalN(entity, fd);
        }

        /// <summary>
        /// Reads through the descriptor directly. A decimal is returned as is, an Int32 is widened,
        /// and a string is parsed with the current culture. DBNull, doubles, longs and other types
        /// fall through to null.
        /// </summary>
        public decimal? getField_DecimalN(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            if (fd != null && entity != null)
            {
                object obj = fd.GetValue(entity);
                if (obj != null)
                {
                    if (obj is System.Decimal)
                        return ((System.Decimal)obj);
                    else if (obj is System.Int32)
                        return ((System.Int32)obj);
                    else if (obj is System.String)
                    {
                        decimal numVar;
                        if (Decimal.TryParse((string)obj, out numVar))
                            return numVar;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The name "ID", compared case-insensitively with the current culture, returns the
        /// entity's own ID without any field lookup. Other names resolve against recordType.
        /// </summary>
        public Guid getField_Guid(MutableEntity entity, string fieldName, string stringFormat = null)
        {
            if (fieldName.Equals("ID", StringComparison.CurrentCultureIgnoreCase))
                return entity.ID;
            else
                return getField_Guid(entity, getFieldDescriptor(fieldName), stringFormat);
        }

        /// <summary>
        /// Reads the field's string form and parses it as a Guid. Null text or text Guid rejects
        /// becomes Guid.Empty instead of an exception.
        /// </summary>
        public Guid getField_Guid(MutableEntity entity, MutableEntityFieldDescriptor fd, string stringFormat = null)
        {
            string strVal = this.getField_StringN(entity, fd, stringFormat);
            if (strVal == null)
                return Guid.Empty;
            else
            {
                try
                {
                    return new Guid(strVal);
                }
                catch
                {
                    return Guid.Empty;
                }
            }            
        }

        public int getField_Int(MutableEntity entity, string fieldName)
        {
            return getField_Int(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// A missing or unconvertible value becomes 0.
        /// </summary>
        public int getField_Int(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            int? v = getField_IntN(entity, fd);
            if (v != null) return (int)v;
            return 0;
        }
        
        public int? getField_IntN(MutableEntity entity, string fieldName)
        {
            return getField_IntN(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// A decimal goes through Convert.ToInt32, which rounds half to even, so 2.5 gives 2 and
        /// 3.5 gives 4, and it throws OverflowException outside the Int32 range. Strings must parse
        /// as whole integers, so "12.0" gives null.
        /// </summary>
        public int? getField_IntN(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            if (fd != null && entity != null)
            {
                object obj = fd.GetValue(entity);
                if (obj != null)
                {
                    if (obj is System.Int32)
                        return ((System.Int32)obj);
                    else if (obj is decimal )
                        return Convert.ToInt32((decimal)obj);
                    else if (obj is System.String)
                    {
                        int numVar;
                        if (Int32.TryParse((string)obj, out numVar))
                            return numVar;
                    }
                }
            }
            return null;
        }

        public PhoneNumber getField_Phone(MutableEntity entity, string fieldName)
        {
            return getField_Phone(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// The value is read through the matching phone descriptor rather than the plain field
        /// descriptor and cast to PhoneNumber. It returns null when either argument or the phone
        /// descriptor is null.
        /// </summary>
        public PhoneNumber getField_Phone(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            if (fd != null && entity != null)
            {
                PhoneNumberFieldDescriptor PFD = getPhoneNumberFieldDescriptor(fd);
                if (PFD != null)
                    return (PhoneNumber)PFD.GetValue(entity);
            }
            return null;
        }

        /// <summary>
        /// The name "ID" returns the entity ID in lowercase hyphenated "d" format. Other names
        /// resolve from the entity's type.
        /// </summary>
        public string getField_String(MutableEntity entity, string fieldName, string stringFormat = null, string emptyValue = "")
        {
            if (fieldName.Equals("ID", StringComparison.CurrentCultureIgnoreCase))
                return entity.ID.ToString("d");
            else
                return getField_String(entity, getFieldDescriptor(entity, fieldName), stringFormat, emptyValue);
        }

        /// <summary>
        /// Null, empty or whitespace-only text is replaced by emptyValue, which defaults to "".
        /// </summary>
        public string getField_String(MutableEntity entity, MutableEntityFieldDescriptor fd, string stringFormat = null, string emptyValue = "")
        {
            string str = getField_StringN(entity, fd, stringFormat);
            if (string.IsNullOrWhiteSpace(str))
                return emptyValue;
            else
                return str;
        }

        public string getField_StringN(MutableEntity entity, string fieldName, string stringFormat = null)
        {
            return getField_StringN(entity, getFieldDescriptor(fieldName), stringFormat);
        }

        public string getField_StringN(MutableEntity entity, MutableEntityFieldDescriptor fd, string stringFormat = null)
        {
            // A format string counts only when it is not blank. Its meaning depends on the value's
            // type in the branches below.
            bool stringFormatExists = !string.IsNullOrWhiteSpace(stringFormat);

            if (fd != null && entity != null)
            {
                object obj = getField(entity, fd);
                if (obj != null)
                {
                    // Strings are returned unchanged. The exception is a phone field read with
                    // format "#", which skips this branch and reaches the digit-only branch
                    // further down.
                    if (obj is System.String && !(fd.ACTFieldType == FieldDataType.PhoneNumber && stringFormat == "#"))
                        return ((System.String)obj);
                    else if (obj is System.DateTime)
                    {
                        // Date values: MinValue is read as empty and gives "". An explicit format
                        // comes next. Otherwise a DateTime field uses "g", a Time field uses the
                        // short time pattern and anything else uses the short date pattern, all in
                        // the current culture.
                        if ((DateTime)obj == DateTime.MinValue)
                            return string.Empty;
                        else if (stringFormatExists)
                            return ((DateTime)obj).ToString(stringFormat);
                        else if (fd.ACTFieldType == FieldDataType.DateTime)
                            return ((DateTime)obj).ToString("g");
                        else if (fd.ACTFieldType == FieldDataType.Time)
                            return ((DateTime)obj).ToShortTimeString();
                        else
                            return ((DateTime)obj).ToShortDateString();
                    }
                    else if (obj is System.Decimal)
                    {
                        // Currency fields always use "C", ignoring stringFormat. Other decimals
                        // use the format only when one is given; without one they fall through to
                        // ToString below.
                        if (fd.ACTFieldType == FieldDataType.CurrencyAmount)
                            return ((decimal)obj).ToString("C");
                        else if (stringFormatExists)
                            return ((decimal)obj).ToString(stringFormat);
                    }
                    else if (fd.ACTFieldType == FieldDataType.PhoneNumber)
                    {
                        // "#" keeps only the digits. For example "(02) 9555-1234" gives
                        // "0295551234".
                        if (stringFormat == "#")
                        {
                            if (obj != null && obj is String)
                            {
                                StringBuilder sb = new StringBuilder();
                                string val = (string)obj;
                                for (int i = 0; i < val.Length; i++)
                                {
                                    char ch = val[i];
                                    if (Char.IsDigit(ch))
                                        sb.Append(ch);
                                }
                                return sb.ToString();
                            }
                        }
                    }                   
                    // Fallback for every other type, for unformatted decimals and for phone values
                    // that were not stripped to digits.
                    return obj.ToString();
                }
            }
            return null;
        }

        public string getField_StringHTML(MutableEntity entity, string fieldName, string stringFormat = null)
        {
            return getField_StringHTML(entity, getFieldDescriptor(fieldName), stringFormat);
        }

        /// <summary>
        /// Converts line breaks for HTML display. When the text contains Environment.NewLine only
        /// those sequences become "&lt;br&gt;"; otherwise bare "\n" characters are replaced. Null
        /// text is returned as null.
        /// </summary>
        public string getField_StringHTML(MutableEntity entity, MutableEntityFieldDescriptor fd, string stringFormat = null)
        {
            string str = getField_StringN(entity, fd, stringFormat);
            if (!string.IsNullOrEmpty(str))
            {
                if (str.Contains(Environment.NewLine))
                {
                    str = str.Replace(Environment.NewLine, "<br>");
                }
                else if (str.Contains("\n"))
                {
                    str = str.Replace("\n", "<br>");
                }
            }
            return str;
        }

        /// <summary>
        /// Returns the string value of a field
        /// If the field is a picklist, the stored value is returned
        /// if returnListDescription is true then the picklist description is returned
        /// </summary>
        public string getField_String(MutableEntity entity, string fieldName, bool returnListDescription)
        {
            return getField_String(entity, getFieldDescriptor(fieldName), returnListDescription);
        }

        /// <summary>
        /// Starts from the stored text, which is "" when blank. Only when that text is not blank
        /// and returnListDescription is true does it look up the field's picklist item by value.
        /// The item's description is returned when it is not blank; otherwise the stored value is
        /// returned.
        /// </summary>
        public string getField_String(MutableEntity entity, MutableEntityFieldDescriptor fd, bool returnListDescription)
        {
            string list_value = getField_String(entity, fd);

            if (!string.IsNullOrWhiteSpace(list_value) & returnListDescription)
            {
                PickList pl = actfwk.PickLists.GetPickList(fd);
                if (pl != null)
                {
                    PickListItem pli = pl.Items.FindByStringValue(list_value, true);
                    if (pli != null && !string.IsNullOrWhiteSpace(pli.Description))
                        return pli.Description;
                }
            }
            return list_value;
        }

        /// <summary>
        /// Returns the string value of a field forced to uppercase
        /// </summary>
        public string getField_String_ToUpper(MutableEntity entity, string fieldName)
        {
            return getField_String_ToUpper(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Blank values give "". ToUpper uses the current culture.
        /// </summary>
        public string getField_String_ToUpper(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            string str = getField_String(entity, fd);
            if (!string.IsNullOrEmpty(str))
                return str.ToUpper();
            else
                return string.Empty;
        }

        /// <summary>
        /// Returns the string value of a field forced to lowercase
        /// </summary>
        public string getField_String_ToLower(MutableEntity entity, string fieldName)
        {
            return getField_String_ToLower(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Blank values give "". ToLower uses the current culture.
        /// </summary>
        public string getField_String_ToLower(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            string str = getField_String(entity, fd);
            if (!string.IsNullOrEmpty(str))
                return str.ToLower();
            else
                return string.Empty;
        }

        /// <summary>
        /// Returns the string value of a field with initial upper case then lower case of the remaining String
        /// </summary>
        public string getField_String_ToInitialCaps(MutableEntity entity, string fieldName)
        {
            return getField_String_ToInitialCaps(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Blank values give "" without calling ActLibrary.ToInitialCaps.
        /// </summary>
        public string getField_String_ToInitialCaps(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            string str = getField_String(entity, fd);
            if (!string.IsNullOrEmpty(str))
                return ActLibrary.ToInitialCaps(str);
            else
                return string.Empty;
        }

        public List<string> getField_MultiSelect(MutableEntity entity, string fieldName)
        {
            return getField_MultiSelect(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Splits the stored text on ';' and trims each entry. Empty entries are removed before
        /// trimming, so "A; B;;C " gives A, B, C, while "A; ;B" keeps an empty middle entry. A
        /// blank field gives an empty list, never null.
        /// </summary>
        public List<string> getField_MultiSelect(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            List<String> selectedValues;
            string strSelectedValues = getField_String(entity, fd);
            if (!String.IsNullOrWhiteSpace(strSelectedValues))
            {
                selectedValues = new List<string>(strSelectedValues.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                if (selectedValues.Count > 0)
                {
                    for (int i = 0; i < selectedValues.Count; i++)
                        selectedValues[i] = selectedValues[i].Trim();
                }
            }
            else
                selectedValues = new List<string>();

            return selectedValues;
        }

        /// <summary>
        /// Joins Address 1 to 3, Suburb or City, State, Postcode and, if asked, Country, each
        /// followed by lineSeparator with no added space. Fields are resolved from the entity's
        /// type. For example "A1", "C" and "S" with ',' give "A1,C,S". countryName is read and
        /// returned even when includeCountry is false.
        /// </summary>
        public string GetSingleLineAddress(MutableEntity entity, string addressFieldPrefix, out string countryName, bool includeCountry = false, char lineSeparator = ',', bool includeBlankValues = false)
        {
            System.Text.StringBuilder addr = new System.Text.StringBuilder();

            // A prefix such as "Business" makes names like "Business Address 1". A blank prefix
            // uses bare names like "Address 1".
            if (!String.IsNullOrWhiteSpace(addressFieldPrefix))
                addressFieldPrefix += " ";

            // Each part has its own try, so a field missing for this record type is skipped and
            // the others are still added.
            try
            {
                string val = getField_String(entity, addressFieldPrefix + "Address 1");
                if (!string.IsNullOrWhiteSpace(val) | includeBlankValues)
                {
                    addr.Append(val);
                    addr.Append(lineSeparator);
                }
            }
            catch
            {
                ;
            }
            try
            {
                string val = getField_String(entity, addressFieldPrefix + "Address 2");
                if (!string.IsNullOrWhiteSpace(val) | includeBlankValues)
                {
                    addr.Append(val);
                    addr.Append(lineSeparator);
                }
            }
            catch
            {
                ;
            }

            try
            {
                string val = getField_String(entity, addressFieldPrefix + "Address 3");
                if (!string.IsNullOrWhiteSpace(val) | includeBlankValues)
                {
                    addr.Append(val);
                    addr.Append(lineSeparator);
                }
            }
            catch
            {
                ;
            }
            // Suburb is preferred. City is used when Suburb is empty, including whitespace since
            // getField_String returns "" for it, or when the Suburb lookup throws. A throw from
            // City inside the inner catch is absorbed by the outer try.
            try
            {
                string val = null;
                try
                {
                    val = getField_String(entity, addressFieldPrefix + "Suburb");
                    if (string.IsNullOrEmpty(val))
                    {
                        try
                        {
                            val = getField_String(entity, addressFieldPrefix + "City");
                        }
                        catch { }
                    }
                }
                catch
                {
                    val = getField_String(entity, addressFieldPrefix + "City");
                }
                if (!string.IsNullOrWhiteSpace(val) | includeBlankValues)
                {
                    addr.Append(val);
                    addr.Append(lineSeparator);
                }
            }
            catch
            {
                ;
            }
            try
            {
                string val = getField_String(entity, addressFieldPrefix + "State");
                if (!string.IsNullOrWhiteSpace(val) | includeBlankValues)
                {
                    addr.Append(val);
                    addr.Append(lineSeparator);
                }
            }
            catch
            {
                ;
            }
            try
            {
                string val = getField_String(entity, addressFieldPrefix + "Postcode");
                if (!string.IsNullOrWhiteSpace(val) | includeBlankValues)
                {
                    addr.Append(val);
                    addr.Append(lineSeparator);
                }
            }
            catch
            {
                ;
            }

            // Starts empty so countryName stays "" when the Country lookup throws.
            countryName = "";
            try
            {
                countryName = getField_String(entity, addressFieldPrefix + "Country");
                if (includeCountry)
                {
                    if (!string.IsNullOrWhiteSpace(countryName) | includeBlankValues)
                    {
                        addr.Append(countryName);
                        addr.Append(lineSeparator);
                    }
                }
            }
            catch
            {
                ;
            }

            // Trailing separators are trimmed only when blank values are skipped. With
            // includeBlankValues the result ends with a separator, and every one of the seven
            // positions is kept.
            if (includeBlankValues)
                return addr.ToString();
            else
                return addr.ToString().TrimEnd(lineSeparator);
        }

        /// <summary>
        /// Looks the user up by logon. When no user is found, the record manager is left unchanged.
        /// </summary>
        public void setRecordManager(MutableEntity entity, string userLogon)
        {
            Act.Framework.Users.User user = actfwk.Users.GetUser(userLogon);

            if (user != null)
                entity.SetRecordManager(user);
        }
        #endregion

        #region Set Field Functions

        /// <summary>
        /// Opportunity Stage and Status are set through typed properties. The method returns even
        /// when the value has the wrong type, so nothing is stored. A non-empty "Record Manager"
        /// value is treated as a user logon. Any other name, including an empty Record Manager,
        /// resolves from the entity's type and goes through the descriptor setter. Name checks are
        /// case-sensitive.
        /// </summary>
        public void setField(MutableEntity entity, string fieldName, object value, string formatString = null)
        {
            if (entity is Opportunity)
            {
                if (fieldName == "Stage")
                {
                    if (value is Stage)
                        ((Opportunity)entity).Stage = (Stage)value;
                    return;
                }
                if (fieldName == "Status")
                {
                    if (value is OpportunityStatus)
                        ((Opportunity)entity).Status = (OpportunityStatus)value;
                    return;
                }
            }
            if (fieldName == "Record Manager" && value != null && !String.IsNullOrEmpty(value.ToString()))
                setRecordManager(entity, value.ToString());
            else
                setField(entity, getFieldDescriptor(entity, fieldName), value, formatString);
        }

        /// <summary>
        /// Returns true if the value has been set against the field.        
        /// </summary>
        public bool setField(MutableEntity entity, MutableEntityFieldDescriptor fd, object value, string formatString = null)
        {
            if (entity == null || fd == null)
                return false;

            // ReadOnly fields can't be set.
            if (fd.IsReadOnly)
                return false;

            // Empty values are allowed unless the field carries an AllowEmptyFieldAttribute saying
            // otherwise. If reading that attribute throws, allowEmpty stays true.
            bool allowEmpty = true;
            try
            {
                Act.Framework.MutableEntities.AllowEmptyFieldAttribute AEFA = (Act.Framework.MutableEntities.AllowEmptyFieldAttribute)fd.Attributes[typeof(Act.Framework.MutableEntities.AllowEmptyFieldAttribute)];
                allowEmpty = AEFA.AllowEmpty;
            }
            catch { ; }

            // Only null or exact "" counts as empty here. Whitespace-only text is not empty, but
            // it is trimmed to "" later for text fields.
            bool valueIsEmpty = value == null || value.ToString() == String.Empty;

            // An empty boolean takes the field's default value. If reading the default attribute
            // throws, the value stays empty and is handled like any other empty value.
            if (fd.ACTFieldType == FieldDataType.Boolean && valueIsEmpty)
            {
                // Default the Value
                try
                {
                    Act.Framework.MutableEntities.DefaultFieldValueAttribute DVA = (Act.Framework.MutableEntities.DefaultFieldValueAttribute)fd.Attributes[typeof(Act.Framework.MutableEntities.DefaultFieldValueAttribute)];
                    value = DVA.DefaultValue;
                    valueIsEmpty = false;
                }
                catch { ; }
            }
            else if ((fd.ACTFieldType == FieldDataType.Date || fd.ACTFieldType == FieldDataType.DateTime || fd.ACTFieldType == FieldDataType.TimeAmount) && value is DateTime && (DateTime)value == DateTime.MinValue)
                valueIsEmpty = true;

            // When empty values are not allowed, the method returns false without touching the
            // field.
            if (!allowEmpty && valueIsEmpty)
                return false;

            // Empty values are stored as "", which clears the field.
            if (valueIsEmpty)
                fd.SetValue(entity, "");
            else
            {
                // Every conversion below starts from this trimmed text unless it uses the original
                // typed value.
                string stringValue = value.ToString().Trim();                
                switch (fd.ACTFieldType)
                {
                    case FieldDataType.Date:
                    case FieldDataType.DateTime:
                    case FieldDataType.TimeAmount:
                        // DateTime is stored as is, and DateTimeOffset is converted to local time.
                        // A double is read as an OLE Automation date whose fraction is the time of
                        // day, so .5 is noon. Other values go to ac.parseDate with formatString,
                        // and text it cannot parse clears the field.
                        if (value is DateTime)
                            fd.SetValue(entity, value);
                        else if (value is DateTimeOffset)
                            fd.SetValue(entity, ((DateTimeOffset)value).ToLocalTime().DateTime);
                        else if( typeof(double) == value.GetType())
                            fd.SetValue(entity, DateTime.FromOADate((double)value));
                        else
                        {
                            DateTime? dtnVal = ac.parseDate(stringValue, formatString);
                            if (dtnVal.HasValue)
                                fd.SetValue(entity, dtnVal);
                            else
                                fd.SetValue(entity, "");
                        }
                        break;
                    // Same as the date branch but with no DateTimeOffset case. Text goes to
                    // ac.parseTime, which does not receive formatString.
                    case FieldDataType.Time:
                        if (value is DateTime)
                            fd.SetValue(entity, value);
                        else if (typeof(double) == value.GetType())
                            fd.SetValue(entity, DateTime.FromOADate((double)value));
                        else
                        {
                            DateTime? dtnVal = ac.parseTime(stringValue);
                            if (dtnVal.HasValue)
                                fd.SetValue(entity, dtnVal);
                            else
                                fd.SetValue(entity, "");
                        }
                        break;
                    case FieldDataType.PhoneNumber:
                        PhoneNumberFieldDescriptor phoneFd = getPhoneNumberFieldDescriptor(fd);
                        // The entity's country is passed to the phone formatter, so the same
                        // digits can be stored differently for records in different countries.
                        string countryName = actfwk.PhoneManager.CountryNameFromEntity(entity);
                        // Input longer than 32 characters is cut to its first 32 before
                        // formatting.
                        if (stringValue.Length > 32)
                            stringValue = stringValue.Substring(0, 32);
                        phoneFd.SetValue(entity, ac.formatPhone(stringValue, countryName, false));
                        break;
                    case FieldDataType.Integer:
                        // Ints are stored as is. Text first has a leading '$' and a trailing '%'
                        // removed and goes through Convert.ToInt32. If that fails, the digits
                        // before the first '.' are kept and every other character dropped, so
                        // "$1,234.56" gives 1234 and "12.7" gives 12. Text with no digits throws
                        // FormatException.
                        if (value is int)
                            fd.SetValue(entity, value);
                        else
                        {
                            try
                            {
                                fd.SetValue(entity, Convert.ToInt32(stringValue.TrimStart('$').TrimEnd('%')));
                            }
                            catch
                            {
                                string num = "";
                                foreach (char ch in stringValue)
                                {
                                    if (Char.IsDigit(ch))  
                                        num += ch.ToString();
                                    else
                                    {
                                        if( ch == '.')
                                            break;
                                    }
                                }
                                fd.SetValue(entity, Convert.ToInt32(num));
                            }
                        }
                        break;
                    case FieldDataType.DecimalNumber:
                    case FieldDataType.CurrencyAmount:
                        // Decimals are stored as is. Other values have spaces and '$' removed and
                        // one trailing '%' trimmed, then are converted with the current culture,
                        // so "12%" stores 12. A failure is rethrown with the cleaned text in the
                        // message.
                        if (value is decimal)
                            fd.SetValue(entity, value);
                        else
                        {
                            string NumStr = stringValue.Replace(" ", "").Replace("$", "").TrimEnd('%');
                            try
                            {
                                fd.SetValue(entity, Convert.ToDecimal(NumStr));
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("Invalid decimal value '" + NumStr + "' - " + ex.Message, ex);
                            }
                        }
                        break;
                    case FieldDataType.Boolean:
                        // Bools are stored as is. Text is lowercased and only "true", "yes", "y"
                        // or "1" gives true; anything else, such as "no" or "2", stores false.
                        // Unlike getField_Bool, "y" is accepted here.
                        if (value is bool)
                            fd.SetValue(entity, value);
                        else
                        {
                            bool brSetting = false;
                            switch (stringValue.ToLower())
                            {
                                case "true":
                                case "yes":
                                case "y":
                                case "1":
                                    brSetting = true;
                                    break;
                            }
                            fd.SetValue(entity, brSetting);
                        }
                        break;
                    case FieldDataType.CharacterMedium:
                    case FieldDataType.CharacterShort:
                    case FieldDataType.CharacterLarge:
                    case FieldDataType.CharacterTiny:
                    case FieldDataType.CharacterSmall:
                        // Text longer than the field's StringSizeAttribute size is cut to that
                        // size; for example size 5 turns "abcdefg" into "abcde".
                        StringSizeAttribute SSA = (StringSizeAttribute)fd.Attributes[typeof(StringSizeAttribute)];
                        if (SSA.Size < stringValue.Length)
                            fd.SetValue(entity, stringValue.Substring(0, (int)SSA.Size));
                        else
                            fd.SetValue(entity, stringValue);
                        break;
                    case FieldDataType.XMLData:
                        // XML fields receive the original object, not the trimmed string.
                        fd.SetValue(entity, value);
                        break;
                    default:
                        // For other field types, just try to set the string value.
                        fd.SetValue(entity, stringValue);
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Null or whitespace values return false and leave the field alone. Otherwise the result
        /// is setField_IfDifferent's result for a field resolved against recordType.
        /// </summary>
        public bool setField_IfValueNotBlank(MutableEntity entity, string fieldName, object value, string formatString = null)
        {
            if (value != null)
            {
                if (!string.IsNullOrWhiteSpace(value.ToString()))
                {
                    return setField_IfDifferent(entity, getFieldDescriptor(fieldName), value, formatString);
                }
            }
            return false;
        }

        /// <summary>
        /// Same as above, for a descriptor the caller has already resolved.
        /// </summary>
        public bool setField_IfValueNotBlank(MutableEntity entity, MutableEntityFieldDescriptor fd, object value)
        {
            if (value != null)
            {
                if (!string.IsNullOrWhiteSpace(value.ToString()))
                {
                    return setField_IfDifferent(entity, fd, value);
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves from the entity's type, and whether the value was written is discarded.
        /// </summary>
        public void setField_IfFieldBlank(MutableEntity entity, string fieldName, object value, string formatString = null)
        {
            setField_IfFieldBlank(entity, getFieldDescriptor(entity, fieldName), value, formatString);
        }

        /// <summary>
        /// The field counts as blank when its text is empty or whitespace, since getField_String
        /// returns "" for both. The method returns true whenever the field was blank, whatever
        /// setField itself returned.
        /// </summary>
        public bool setField_IfFieldBlank(MutableEntity entity, MutableEntityFieldDescriptor fd, object value, string formatString = null)
        {
            string str = getField_String(entity, fd);

            if (string.IsNullOrEmpty(str))
            {
                setField(entity, fd, value, formatString);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Sets a field value and returns true only if the setting is different to the original value.        
        /// </summary>
        public bool setField_IfDifferent(MutableEntity entity, string fieldname, object value, bool notBlank = true, string formatString = null)
        {
            // notBlank defaults to true, so blank values are ignored unless the caller passes
            // false.
            if (notBlank && (value == null || string.IsNullOrWhiteSpace(value.ToString())))
                return false;

            // Resolution is against recordType, and unknown names throw here rather than returning
            // false.
            MutableEntityFieldDescriptor fd = getFieldDescriptor(fieldname);
            if (fd != null)
                return setField_IfDifferent(entity, fd, value, formatString);
            return false;
        }

        /// <summary>
        /// Sets a field value and returns true only if the setting is different to the original value.        
        /// </summary>
        public bool setField_IfDifferent(MutableEntity entity, MutableEntityFieldDescriptor fd, object value, string formatString = null)
        {
            // Compares the current display text with value.ToString(), ignoring case, so "ABC"
            // over "abc" is no change. Formatting matters: a currency field's "C" text compared
            // with a plain number counts as different and is rewritten. The change is logged
            // before setField runs, and true is returned even when setField refuses the value.
            string originalValue = getField_String(entity, fd);
            string val = value != null ? value.ToString() : "";
            if (!val.Equals(originalValue, StringComparison.InvariantCultureIgnoreCase))
            {
                Logging.WriteLine(fd.DisplayName + " changes from '" + originalValue + "' to '" + val + "'");
                setField(entity, fd, value, formatString);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the field's picklist binding to report whether entries are limited to the list.
        /// </summary>
        public bool isLimitList(MutableEntityFieldDescriptor FD)
        {
            IPickListControlSupport pickListSupport = actfwk.PickLists;
            return pickListSupport.GetPickListBindingInfo(FD).IsLimitToList;
        }

        /// <summary>
        /// Create a new field descriptor without saving it        
        /// </summary>
        private FieldDescriptor newFieldDescriptor(string fieldName, string fieldAlias, FieldDataType fieldType, bool allowBlank, bool isPrimaryField, bool generateHistory)
        {
            // The new descriptor always targets this instance's recordType. allowBlank,
            // isPrimaryField and generateHistory map to AllowEmpty, IsPrimary and IsTracked.
            FieldDescriptor fd = new FieldDescriptor(fieldName, fieldAlias, recordType, fieldType);

            fd.AllowEmpty = allowBlank;
            fd.IsPrimary = isPrimaryField;
            fd.IsTracked = generateHistory;

            return fd;
        }

        /// <summary>
        /// Adds and saves a field of the given field type
        /// </summary>        
        private void addField(string fieldName, string fieldAlias, FieldDataType fieldType, bool allowBlank, bool isPrimaryField, bool generateHistory)
        {
            // Saves at once, and this method does not check whether the field already exists.
            FieldDescriptor fd = newFieldDescriptor(fieldName, fieldAlias, fieldType, allowBlank, isPrimaryField, generateHistory);
            // save field..
            actfwk.Fields.Save(fd);
        }

        /// <summary>
        /// A null or empty name returns null, so callers can pass the result straight to
        /// addField_Character as "no dropdown". Otherwise the picklist comes from the library's
        /// getPickList with the given description and items.
        /// </summary>
        public PickListAttribute newPickListAttribute(string pickListName, string pickListDescription, List<PickListItem> pickListItems)
        {
            Act.Framework.Database.PickListAttribute pla = null;
            if (pickListName != null && pickListName != String.Empty)
            {
                PickList pl = ac.PickLists.getPickList(pickListName, true, pickListDescription, pickListItems);
                if (pl != null)
                    pla = new PickListAttribute(pl,
                                                false,
                                                false,
                                                true,
                                                false);
            }          
            return pla;
        }

        /// <summary>
        /// Add a text type of field to the current database file and table.
        /// </summary>
        public void addField_Character(string fieldName, int fieldLength, FieldDataType fieldType = FieldDataType.CharacterShort, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false, string defaultValue = null, string fieldMask = null, PickListAttribute dropdownList = null)
        {
            // The public add methods use the field name as its alias too.
            FieldDescriptor fd = newFieldDescriptor(fieldName, fieldName, fieldType, allowBlank, isPrimaryField, generateHistory);

            // Size, default, mask and dropdown are attached only for Tiny, Small, Medium and
            // Short. CharacterLarge or a non-character type is saved without them, and fieldLength
            // is ignored.
            switch (fieldType)
            {
                case FieldDataType.CharacterTiny:
                case FieldDataType.CharacterSmall:
                case FieldDataType.CharacterMedium:
                case FieldDataType.CharacterShort:
                    fd.Attributes[FieldProperty.Size] = new LengthAttribute(fieldLength);
                    fd.Attributes[FieldProperty.DefaultValue] = new DefaultValueAttribute(defaultValue);
                    fd.Attributes[FieldProperty.Mask] = new MaskAttribute(fieldMask);
                    if (dropdownList != null)
                        fd.Attributes[FieldProperty.PickList] = dropdownList;
                    break;
                default:
                    break;
            }

            // save field...
            actfwk.Fields.Save(fd);
        }

        /// <summary>
        /// Adds a currency type field to the current database file and table.
        /// </summary>
        public void addField_Currency(string fieldName, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false, decimal defaultValue = 0)
        {
            // The field always has precision 16,2.
            addField_Decimal(fieldName, fieldName, FieldDataType.CurrencyAmount, allowBlank, isPrimaryField, generateHistory, defaultValue, 16, 2, null);
        }

        /// <summary>
        /// Adds a date type field to the current database file and table.
        /// </summary>
        public void addField_Date(string fieldname, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false)
        {
            addField(fieldname, fieldname, FieldDataType.Date, allowBlank, isPrimaryField, generateHistory);
        }

        /// <summary>
        /// Adds a date/time type field to the current database file and table.
        /// </summary>
        public void addField_DateTime(string fieldName, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false)
        {
            addField(fieldName, fieldName, FieldDataType.DateTime, allowBlank, isPrimaryField, generateHistory);
        }

        /// <summary>
        /// Adds a time type field to the current database file and table.
        /// </summary>
        public void addField_Time( string fieldName, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false)
        {
            addField(fieldName, fieldName, FieldDataType.Time, allowBlank, isPrimaryField, generateHistory);
        }        

        /// <summary>
        /// Adds a decimal number type of field to the current database file and table.
        /// </summary>
        ///<param name="leftPrecision">The precision of the left of the decimal point, reduced by 1.</param>
        /// <param name="rightPrecision">The precision of the right of the decimal point</param>
        /// <remarks>A precision of 3,2 will allow numbers -999.99 to 999.99</remarks>
        public void addField_Decimal(string fieldName, int leftPrecision = 16, int rightPrecision = 9)
        {
            // Fixed settings for plain decimals: blank allowed, not primary, no history, default 0
            // and no dropdown.
            addField_Decimal(fieldName, fieldName, FieldDataType.DecimalNumber, true, false, false, 0, leftPrecision, rightPrecision, null);
        }

        /// <summary>
        /// Shared worker for addField_Currency and the public addField_Decimal; only these two
        /// callers are in this class.
        /// </summary>
        private void addField_Decimal(string fieldName, string fieldAlias, FieldDataType fieldType, bool allowBlank, bool isPrimaryField, bool generateHistory, decimal defaultValue, int leftPrecision, int rightPrecision, PickListAttribute dropdownList)
        {
            FieldDescriptor fd = newFieldDescriptor(fieldName, fieldAlias, fieldType, allowBlank, isPrimaryField, generateHistory);

            // Only DecimalNumber and CurrencyAmount receive precision and a default.
            switch (fieldType)
            {
                case FieldDataType.DecimalNumber:
                case FieldDataType.CurrencyAmount:
                    fd.Attributes[FieldProperty.Precision] = new DecimalPrecisionAttribute(leftPrecision, rightPrecision);
                    fd.Attributes[FieldProperty.DefaultValue] = new DefaultValueAttribute(defaultValue);
                    if (dropdownList != null)
                        fd.Attributes[FieldProperty.PickList] = dropdownList;
                    break;
                default:
                    break;
            }

            // save field...
            actfwk.Fields.Save(fd);
        }

        /// <summary>
        /// Adds a boolean type of field to the current database file and table.
        /// </summary>
        public void addField_YesNo( string fieldName, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false, bool defaultValue = false)
        {
            addField_YesNo(fieldName, fieldName, allowBlank, isPrimaryField, generateHistory, defaultValue);
        }
        /// <summary>
        /// Every yes/no field is saved with an explicit default value attribute, false unless
        /// stated.
        /// </summary>
        private void addField_YesNo(string fieldName, string fieldAlias, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false, bool defaultValue = false)
        {
            FieldDescriptor fd = newFieldDescriptor(fieldName, fieldAlias, FieldDataType.Boolean, allowBlank, isPrimaryField, generateHistory);
            
            fd.Attributes[FieldProperty.DefaultValue] = new DefaultValueAttribute(defaultValue);

            // save field..
            actfwk.Fields.Save(fd);
        }

        #endregion       

        #region Accessors

        public Act.Framework.MutableEntities.Accessor getAccessor_ForTeam(Team t)
        {
            // The team must not be null, since its name is read directly.
            return getAccessor_ForTeam(t.Name);
        }

        /// <summary>
        /// Searches contact accessors for the text "Team-" + teamName, where each accessor gives
        /// its AccessorType text, a dash and its name. The match is exact and case-sensitive and
        /// the first match wins. A blank team name or no match returns Accessor.Empty.
        /// </summary>
        public Act.Framework.MutableEntities.Accessor getAccessor_ForTeam(string teamName)
        {
            if (!String.IsNullOrEmpty(teamName))
            {
                Accessor[] ACs = actfwk.Contacts.GetAccessors();
                string strName = "Team-" + teamName;
                // look for exact team name
                for (int i = 0; i < ACs.Length; i++)
                {
                    string strVal = ACs[i].AccessorType.ToString() + "-" + ACs[i].Name;
                    if (strVal == strName)
                    {
                        return ACs[i];
                    }
                }
            }
            return Act.Framework.MutableEntities.Accessor.Empty;
        }

        public Act.Framework.MutableEntities.Accessor getAccessor_ForUser(User u)
        {
            // Matches on the user's display name, not the logon.
            return getAccessor_ForUser(u.DisplayName);
        }

        /// <summary>
        /// Same exact match as the team lookup but with the "User-" prefix. There is no blank-name
        /// check, so an empty name searches for "User-".
        /// </summary>
        public Act.Framework.MutableEntities.Accessor getAccessor_ForUser(string userName)
        {
            Accessor[] ACs = actfwk.Contacts.GetAccessors();
            string strName = "User-" + userName;
            // look for exact user name
            for (int i = 0; i < ACs.Length; i++)
            {
                string strVal = ACs[i].AccessorType.ToString() + "-" + ACs[i].Name;
                if (strVal == strName)
                {
                    return ACs[i];
                }
            }
            return Act.Framework.MutableEntities.Accessor.Empty;
        }

        public Act.Framework.MutableEntities.Accessor getAccessor_ForUser_FromField(MutableEntity entity, string fieldName)
        {
            // Resolves the field against recordType.
            return getAccessorForUser_FromField(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Reads a user logon from the field, looks up that user and returns the accessor matching
        /// their display name. A blank field, an unknown user or an exception during lookup returns
        /// Accessor.Empty.
        /// </summary>
        public Act.Framework.MutableEntities.Accessor getAccessorForUser_FromField(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            if (fd != null)
            {
                string userLogon = getField_String(entity, fd);
                if (userLogon != String.Empty)
                {
                    try
                    {
                        User user = ac.Users.getUser(userLogon);
                        if (user != null)
                        {
                            return getAccessor_ForUser(user);
                        }
                    }
                    catch { ; }
                }
            }
            return Act.Framework.MutableEntities.Accessor.Empty;
        }

        #endregion

        #region Validation

        /// <summary>
        /// A primary field is reported as empty only when its value is null. Empty strings and
        /// DBNull count as having a value. Display names of the empty fields come back through
        /// emptyFields.
        /// </summary>
        public bool check_AllPrimaryFieldsHaveValues(MutableEntity entity, out List<string> emptyFields)
        {
            emptyFields = new List<string>();
            MutableEntityFieldDescriptor[] pkfds = GetPrimaryFieldDescriptors();
            object val = null;
            foreach (MutableEntityFieldDescriptor fd in pkfds)
            {
                val = fd.GetValue(entity);
                if (val == null)
                    emptyFields.Add(fd.DisplayName);
            }
            return emptyFields.Count == 0;
        }

        #endregion

        #region EntityList Conversion

        /// <summary>
        /// Collects the IDs of the given entities and fetches them again as contacts, so the typed
        /// list comes from a new fetch by ID rather than a cast of the input list.
        /// </summary>
        public ContactList ConvertToContactList(MutableEntityList meList)
        {
            List<Guid> entsToGet = new List<Guid>();
            foreach (MutableEntity re in meList)
                entsToGet.Add(re.ID);
            return actfwk.Contacts.GetContactsByID(null, entsToGet.ToArray());
        }

        /// <summary>
        /// Same ID collection and refetch, returning companies.
        /// </summary>
        public CompanyList ConvertToCompanyList(MutableEntityList meList)
        {
            List<Guid> entsToGet = new List<Guid>();
            foreach (MutableEntity re in meList)
                entsToGet.Add(re.ID);
            return actfwk.Companies.GetCompaniesByID(null, entsToGet.ToArray());
        }

        /// <summary>
        /// Same ID collection and refetch, returning groups.
        /// </summary>
        public GroupList ConvertToGroupList(MutableEntityList meList)
        {
            List<Guid> entsToGet = new List<Guid>();
            foreach (MutableEntity re in meList)
                entsToGet.Add(re.ID);
            return actfwk.Groups.GetGroupsByID(null, entsToGet.ToArray());
        }

        /// <summary>
        /// Same ID collection and refetch, returning opportunities.
        /// </summary>
        public OpportunityList ConvertToOpportunityList(MutableEntityList meList)
        {
            List<Guid> entsToGet = new List<Guid>();
            foreach (MutableEntity re in meList)
                entsToGet.Add(re.ID);
            return actfwk.Opportunities.GetOpportunitiesByID(null, entsToGet.ToArray());
        }

        #endregion
    }
}

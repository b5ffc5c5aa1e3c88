/*
 * Wraps contact records for the rest of the program: it resolves field descriptors by name,
 * derives name parts from stored name fields, and runs lookups that turn a field descriptor plus
 * values or dates into criteria arrays whose last entry carries the End operator. Most query
 * methods go through the same path: descriptor to criteria column, then a contact lookup, then a
 * sorted ContactList, returning null when no descriptor or criteria exist. Helpers pick the first
 * result or build sort orders, and duplicateContact copies every writable field into a newly
 * created record and saves it.
 */
using System;
using System.Collections.Generic;
using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.Contacts;
using Act.Framework.Database;
using Act.Framework.Lookups;
using Act.Framework.MutableEntities;
using Act.Framework.Phones;
using Act.Shared.Collections;
namespace IxviVex
{
    public class Contacts :  MutableEntities
    {   
        public static string MenuURN = "act-ui://com.act/application/menu/contact/";
        /// <summary>
        /// Fixes the base class to contact records, so the inherited getFieldDescriptor and
        /// getField_String calls used below resolve against contact fields.
        /// </summary>
        public Contacts(ActLibrary actLibrary) : base(actLibrary, RecordType.ContactRecord) { }
        #region common contact field Descriptors
        /// <summary>
        /// Casts whatever the inherited lookup returns, so a name that resolves to a non-contact
        /// descriptor fails with an invalid cast rather than returning null.
        /// </summary>
        public ContactFieldDescriptor GetContactFieldDescriptor(string fieldName) => (ContactFieldDescriptor)getFieldDescriptor(fieldName);
        /// <summary>
        /// Each of these properties repeats the lookup on every access instead of caching the
        /// descriptor.
        /// </summary>
        public ContactFieldDescriptor fdContactName { get { return GetContactFieldDescriptor("TBL_CONTACT.FULLNAME"); } }
        public ContactFieldDescriptor fdCompanyName { get { return GetContactFieldDescriptor("TBL_CONTACT.COMPANYNAME"); } }
        public ContactFieldDescriptor fdEmail { get { return GetContactFieldDescriptor("TBL_CONTACT.BUSINESS_EMAIL"); } }
        /// <summary>
        /// Matches on the display name, not the internal field name, ignoring case; the first match
        /// wins and a name with no match throws instead of returning null.
        /// </summary>
        public ContactFieldDescriptor GetSecondaryContactFieldDescriptor(string fieldName)
        {
            var fds = actfwk.Contacts.GetSecondaryContactFieldDescriptors();
            foreach (var fd in fds)
            {
                if (fieldName.Equals(fd.DisplayName, StringComparison.InvariantCultureIgnoreCase))
                    return fd;
            }
            throw new Exception(String.Format("Invalid Field Name: {0}", fieldName));
        }

        #endregion
        #region get field value methods
        /// <summary>
        /// Relies on FullName ending with LastName and strips that many characters from the end.
        /// For example, "Mary Ann Smith" with last name "Smith" gives "Mary Ann". A full name equal
        /// to the last name yields an empty string, and a blank last name returns the whole full
        /// name.
        /// </summary>
        public string Get_GivenNames(Contact c)
        {
            if (!String.IsNullOrWhiteSpace(c.FullName))
            {
                if (String.IsNullOrWhiteSpace(c.LastName))
                    return c.FullName;
                else if (c.FullName == c.LastName)
                    return "";
                else
                    return c.FullName.Substring(0, c.FullName.Length - c.LastName.Length).Trim();
            }
            else return "";
        }

        /// <summary>
        /// Cuts the first name's length off the front and the last name's length off the end, then
        /// trims. For example, "John Paul Smith" with first name "John" and last name "Smith"
        /// becomes " Paul Smith", then " Paul ", and returns "Paul". Either name part may be empty,
        /// in which case that side is left uncut.
        /// </summary>
        public string GetMiddleName(Contact c)
         {
            if (!String.IsNullOrEmpty(c.FullName))
            {
                var middleName = c.FullName;
                if (!String.IsNullOrEmpty(c.FirstName))
                    middleName = middleName.Substring(c.FirstName.Length);
                if (!String.IsNullOrEmpty(c.LastName))
                    middleName = middleName.Substring(0, middleName.Length - c.LastName.Length);
                if (!String.IsNullOrEmpty(middleName))
                    return middleName.Trim();
            }
            return String.Empty;
        } 
        #endregion
        #region GetContacts
        /// <summary>
        /// Returns the first numeric value of _FieldName (sorted descending) plus one,
        /// or _Default plus one when none is found, padded to _PaddingCount with _PaddingCharacter.
        /// </summary>
        public string nextID(string _FieldName, int _Default, int _PaddingCount, char _PaddingCharacter)
        {
            // Sorting descending puts the highest stored value first, so the loop normally stops
            // at the first contact.
            ContactList list = actfwk.Contacts.GetContacts(new SortCriteria[] { new SortCriteria(getFieldDescriptor(_FieldName), System.ComponentModel.ListSortDirection.Descending) });
            int lastDigit = _Default;
            if (list != null && list.Count > 0)
            {
                foreach (Contact c in list)
                {
                    // A contact whose field read throws is skipped silently, and the scan moves on
                    // to the next contact.
                    try
                    {
                        var idStr = getField_String(c, _FieldName);
                        int parsed;
                        if (Int32.TryParse(idStr, out parsed))
                        {
                            lastDigit = parsed;
                            break;
                        }
                    }
                    catch { }
                }
            }
            // Increments whichever value was found, or the default. For example, a stored "0041"
            // with padding 5 and '0' gives "00042", and no numeric value with default 1000 gives
            // "1001". PadLeft never shortens a longer result.
            return (++lastDigit).ToString().PadLeft(_PaddingCount,_PaddingCharacter);
        }

        public Contact GetContact(Activity _Activity)
        {
            // Returns the activity's first contact in full-name order, or null when the activity
            // has none.
            ContactList list = actfwk.Activities.ActivityContactsAsContactList(_Activity, SortBy_ContactName);
            if (list != null && list.Count > 0)
                return list[0];
            else return null;
        }
        public ContactList GetContacts(ContactFieldDescriptor searchField, object searchValue, OperatorEnum searchOperation = OperatorEnum.ooContain, SortCriteria[] sortCriterias = null, bool includeUsers = true)
        {
            // Builds a single criterion closed with End, so the lookup has exactly one condition.
            return actfwk.Lookups.LookupContactsReplace(new Criteria[] { new Criteria(LogicalOperator.End, 0, 0, GetCriteriaColumn(searchField), searchOperation, searchValue) }, true, includeUsers).GetContacts(sortCriterias);
        }

        public ContactList GetContacts(ContactFieldDescriptor searchField, object[] searchValues, OperatorEnum searchOperation = OperatorEnum.ooContain, SortCriteria[] sortCriterias = null, bool includeUsers = true)
        {
            List<Criteria> criteria = new List<Criteria>();
            var _searchField = GetCriteriaColumn(searchField);
            // Each value becomes an Or criterion on the same column, so a contact matching any
            // value is returned. For example, {"A","B"} yields A(Or) and B(Or), and the last is
            // then switched to End.
            foreach (var v in searchValues)
            {
                criteria.Add(new Criteria(LogicalOperator.Or, 0, 0, _searchField, searchOperation, v));                
            }
            // An empty value array produces no criteria, and the method returns null without
            // running a lookup.
            if (criteria.Count > 0)
            {
                criteria[criteria.Count - 1].LogicalOperator = LogicalOperator.End;
                return actfwk.Lookups.LookupContactsReplace(criteria.ToArray(), true, includeUsers).GetContacts(sortCriterias);
            }
            else
                return null;
        }
        /// <summary>
        /// Same search as the single-value GetContacts, reduced to the first contact in the
        /// requested sort order, or null.
        /// </summary>
        public Contact GetContact(ContactFieldDescriptor searchField, object searchValue, OperatorEnum searchOperation = OperatorEnum.ooContain, SortCriteria[] sortCriterias = null, bool includeUsers = true)
        {
            var list = GetContacts(searchField, searchValue, searchOperation, sortCriterias, includeUsers);
            if (list != null && list.Count > 0)
                return list[0];
            else return null;
        }
        public Contact GetContactBy_Id(Guid contactId)
        {
            // Looks up by an array holding just this one ID, so at most the first entry matters.
            var list = actfwk.Contacts.GetContactsByID(null, new Guid[] { contactId });
            if (list != null && list.Count > 0)
                return list[0];
            else return null;
        }
        /// <summary>
        /// new Guid throws a FormatException for a string that is not a valid GUID.
        /// </summary>
        public Contact GetContactBy_Id(String idStr) => GetContactBy_Id(new Guid(idStr));
        public ContactList lookupContacts(string fieldName, object fieldValue, OperatorEnum operater = OperatorEnum.ooContain, string sortByFieldName = null) => lookupContacts(GetContactFieldDescriptor(fieldName), fieldValue, operater, sortByFieldName);
        public ContactList lookupContacts(ContactFieldDescriptor fd, object fieldValue, OperatorEnum operater = OperatorEnum.ooContain, string sortByFieldName = null)
        {
            if (fd != null)
            {
                Criteria[] criteria = new Criteria[] { new Criteria(LogicalOperator.End, 0, 0, actfwk.Lookups.GetCriteriaColumn(fd), operater, fieldValue) };
                // With no sort field name given, results fall back to full-name ascending order.
                SortCriteria[] criterias = sortByFieldName != null ? new SortCriteria[] { new SortCriteria(getFieldDescriptor(sortByFieldName), System.ComponentModel.ListSortDirection.Ascending) } : SortBy_ContactName;
                return actfwk.Lookups.LookupContactsReplace(criteria).GetContacts(criterias);
            }
            else return null;
        }

        public ContactList lookupContacts_DateRange(string fieldName, DateTime? fromDate, DateTime? toDate, string sortByFieldName = null) => lookupContacts_DateRange(GetContactFieldDescriptor(fieldName), fromDate, toDate,sortByFieldName);
        /// <summary>
        /// Dates are sent as text in "dd/MM/yyyy hh:mmtt" form, 12-hour clock with AM/PM. Only a
        /// from date gives "after or on", only a to date gives "before or on", and both give an And
        /// pair. With neither date, no criteria are built and null is returned.
        /// </summary>
        public ContactList lookupContacts_DateRange(ContactFieldDescriptor fd, DateTime? fromDate, DateTime? toDate, string sortByFieldName = null)
        {
            if (fd != null)
            {
                var field = actfwk.Lookups.GetCriteriaColumn(fd);
                Criteria[] criteria = null;
                if (fromDate.HasValue && !toDate.HasValue)
                    criteria = new Criteria[] { new Criteria(LogicalOperator.End, 0, 0, field, OperatorEnum.ooAfterOrOn, fromDate.Value.ToString("dd/MM/yyyy hh:mmtt")) };
                else if (!fromDate.HasValue && toDate.HasValue)
                    criteria = new Criteria[] { new Criteria(LogicalOperator.End, 0, 0, field, OperatorEnum.ooBeforeOrOn, toDate.Value.ToString("dd/MM/yyyy hh:mmtt")) };
                else if (fromDate.HasValue && toDate.HasValue)
                {
                    // When both dates fall on the same calendar day, a single "contains" match on
                    // the from date's text is used instead of a range, so the to date's time is
                    // ignored.
                    if (fromDate.Value.Date == toDate.Value.Date)
                        criteria = new Criteria[] { new Criteria(LogicalOperator.End, 0, 0, field, OperatorEnum.ooContain, fromDate.Value.ToString("dd/MM/yyyy hh:mmtt")) };
                    else
                        criteria = new Criteria[] { new Criteria(LogicalOperator.And, 0, 0, field, OperatorEnum.ooAfterOrOn, fromDate.Value.ToString("dd/MM/yyyy hh:mmtt")),
                                                    new Criteria(LogicalOperator.End, 0, 0, field, OperatorEnum.ooBeforeOrOn, toDate.Value.ToString("dd/MM/yyyy hh:mmtt")) };
                }
                if (criteria != null)
                {
                    SortCriteria[] criterias = sortByFieldName != null ? new SortCriteria[] { new SortCriteria(getFieldDescriptor(sortByFieldName), System.ComponentModel.ListSortDirection.Ascending) } : SortBy_ContactName;
                    return actfwk.Lookups.LookupContactsReplace(criteria).GetContacts(criterias);
                }
            }
            return null;
        }
        public ContactList lookupContactsBy_CompanyContact(string companyName, string contactName, string sortByFieldName = null)
        {
            ContactFieldDescriptor fdContact = fdContactName;
            ContactFieldDescriptor fdCompany = fdCompanyName;
            if (fdContact != null && fdCompany != null)
            {
                // Both conditions use "contains" and are joined by And, so a contact must partly
                // match both the company and the contact name.
                Criteria[] criteria = new Criteria[] { new Criteria(LogicalOperator.And, 0, 0, actfwk.Lookups.GetCriteriaColumn(fdCompany), OperatorEnum.ooContain, companyName),
                                                       new Criteria(LogicalOperator.End, 0, 0, actfwk.Lookups.GetCriteriaColumn(fdContact), OperatorEnum.ooContain, contactName) };
                SortCriteria[] criterias = sortByFieldName != null ? new SortCriteria[] { new SortCriteria(getFieldDescriptor(sortByFieldName), System.ComponentModel.ListSortDirection.Ascending) } : SortBy_ContactName;
                ContactList contacts =  actfwk.Lookups.LookupContactsReplace(criteria).GetContacts(criterias);
                var count = contacts.Count;
                return contacts;
            }
            else return null;
        }
        /// <summary>
        /// Searches and sorts on the same create-date field, so results run from the earliest
        /// matching creation onward.
        /// </summary>
        public ContactList lookupContacts_CreatedAfter(DateTime createDate) => lookupContacts_DateRange("CREATE DATE", createDate, null, "CREATE DATE");
        public ContactList lookupContacts_EditedAfter(DateTime editDate) => lookupContacts_DateRange("Edit Date", editDate, null, "Edit Date");
        /// <summary>
        /// Each sort property builds a fresh array on every access, so callers may modify the
        /// result without affecting later calls.
        /// </summary>
        public SortCriteria[] SortBy_ContactName { get { return new SortCriteria[] { new SortCriteria(actfwk.Contacts.GetContactFieldDescriptor("TBL_CONTACT.FULLNAME", true), System.ComponentModel.ListSortDirection.Ascending) }; } }
        public SortCriteria[] SortBy_FirstNameSurname { get { return new SortCriteria[] { new SortCriteria(actfwk.Contacts.GetContactFieldDescriptor("TBL_CONTACT.FIRSTNAME", true), System.ComponentModel.ListSortDirection.Ascending), new SortCriteria(actfwk.Contacts.GetContactFieldDescriptor("TBL_CONTACT.LASTNAME", true), System.ComponentModel.ListSortDirection.Ascending) }; } }
        public SortCriteria[] SortBy_FirstName { get { return new SortCriteria[] { new SortCriteria(actfwk.Contacts.GetContactFieldDescriptor("TBL_CONTACT.FIRSTNAME", true), System.ComponentModel.ListSortDirection.Ascending) }; } }
        public SortCriteria[] SortBy_Company { get { return new SortCriteria[] { new SortCriteria(actfwk.Contacts.GetContactFieldDescriptor("TBL_CONTACT.COMPANYNAME", true), System.ComponentModel.ListSortDirection.Ascending) }; } }
        public SortCriteria[] SortBy_CreateDate { get { return new SortCriteria[] { new SortCriteria(getFieldDescriptor("Create Date"), System.ComponentModel.ListSortDirection.Ascending) }; } }
        public SortCriteria[] SortBy_EditDate { get { return new SortCriteria[] { new SortCriteria(getFieldDescriptor("Edit Date"), System.ComponentModel.ListSortDirection.Ascending) }; } }
        #endregion
        #region GetContact
        /// <summary>
        /// Creates a new record and copies every field that is not read-only from the source. The
        /// full name is assigned through the property, and every other field goes through its
        /// descriptor.
        /// </summary>
        public Contact duplicateContact(Contact _Source)
        {
            Contact c = actfwk.Contacts.CreateContact();
            var fds = actfwk.Contacts.GetContactFieldDescriptors();
            foreach (var fd in fds)
            {
                if (!fd.IsReadOnly)
                {
                    if (fd.Name == "TBL_CONTACT.FULLNAME")
                    {
                        c.FullName = _Source.FullName;
                    }
                    else
                    {
                        // Telephone fields are copied through the phone-number descriptor, and
                        // then again through the general descriptor on the next line.
                        if (fd.ACTFieldType == FieldDataType.TelephoneNumber)
                        {
                            var nfd = actfwk.PhoneManager.GetPhoneNumberFieldDescriptor(fd.Name);
                            nfd.SetValue(c, nfd.GetValue(_Source));
                        }
                        fd.SetValue(c, fd.GetValue(_Source));
                    }
                }
            }
            // A company link is copied only when the source has a non-empty company ID.
            if (_Source.CompanyID != Guid.Empty)
            {
                Act.Framework.Companies.Company c1 = actfwk.Contacts.GetLinkedCompany(_Source);
                c.SetCompanyLink(c1);
            }
            // For a limited-access record, the accessor list for the current user is read, the
            // record is set to public and saved, and those accessors are then applied to it.
            if (c.IsLimitedAccess())
            {
                Guid[] ids = new Guid[] { actfwk.CurrentUser.ID };
                Accessor[] acs = actfwk.Contacts.GetAccessors(ids);
                c.AccessType = AccessType.Public;
                c.Update();
                actfwk.Contacts.SetAccessors(c, acs);
            }
            // Saves the record again after all copies, so the returned contact is already stored.
            c.Update();
            return c;
        }
        public bool IsUserMyRecord(Contact CONTACT) => ac.actfwk.Contacts.GetContactsUsers(null).Contains(CONTACT);
        #endregion
    }
}

/*
 * Wraps company lookups and creation in the Act.Framework database on top of the MutableEntities
 * base type. Most queries resolve a field name to a CompanyFieldDescriptor, build criteria through
 * actfwk.Lookups, and return a CompanyList sorted ascending by a named field or, by default, by
 * company name. The single-record getters return the first match or null instead of throwing.
 * nextID derives the next numeric custom ID from the values already stored on companies.
 */
using Act.Framework;
using Act.Framework.Lookups;
using Act.Framework.MutableEntities;
using Act.Shared.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IxviVex
{
    public class Companies : MutableEntities
    {
        /// <summary>
        /// Tells the base type that these entities are company records.
        /// </summary>
        public Companies(ActLibrary actLibrary)
            : base(actLibrary, Act.Framework.RecordType.Company)
        {
        }

        public Act.Framework.Companies.CompanyFieldDescriptor getCompanyFieldDescriptor(string fieldName)
        {
            return (Act.Framework.Companies.CompanyFieldDescriptor)getFieldDescriptor(fieldName);
        }

        public Act.Framework.Companies.CompanyFieldDescriptor fdCompanyName
        {
            get
            {
                return (Act.Framework.Companies.CompanyFieldDescriptor)getFieldDescriptor("TBL_COMPANY.NAME");
            }
        }

        /// <summary>
        /// Integer ID I.E. Custom ID
        /// </summary>
        public string nextID(string fieldName, int defaultValue, int paddingCount, char paddingCharacter)
        {
            // Companies come back sorted descending on the ID field, so the first value that
            // parses as an integer is taken as the current highest.
            var list = actfwk.Companies.GetCompanies(new SortCriteria[] {
                        new SortCriteria(ac.Companies.getCompanyFieldDescriptor(fieldName), ListSortDirection.Descending)
                    });
            int lastID = defaultValue;
            if (list != null && list.Count > 0)
            {
                foreach (var c in list)
                {
                    // A record whose field cannot be read is skipped rather than stopping the
                    // scan.
                    try
                    {
                        var idStr = ac.Companies.getField_String(c, fieldName);
                        int parsed;
                        if (int.TryParse(idStr, out parsed))
                        {
                            lastID = parsed;
                            break;
                        }
                    }
                    catch { }
                }
            }
            // Example: if the first parsable value is "0042", with paddingCount 5 and '0', the
            // result is "00043". If no value parses, the result is defaultValue + 1. PadLeft never
            // shortens a longer number.
            int nextID = lastID + 1;
            return nextID.ToString().PadLeft(paddingCount, paddingCharacter);
        }

        /// <summary>
        /// A string that is not a valid Guid throws here, outside the try in the overload it calls.
        /// </summary>
        public Act.Framework.Companies.Company getCompanyBy_Id(string idStr) => getCompanyBy_Id(new Guid(idStr));

        public Act.Framework.Companies.Company getCompanyBy_Id(Guid id)
        {
            try
            {
                // An empty result makes list[0] throw, which the catch turns into null.
                var list = actfwk.Companies.GetCompaniesByID(null, new Guid[] { id });
                return list[0];
            }catch
            {
                return null;
            }
        }

        public Act.Framework.Companies.Company getCompany(string companyName)
        {
            // Lookup by company name
            var sqlNameFieldDescriptor = getCompanyFieldDescriptor("Company");
            // Matches the name exactly through the TBL_COMPANY.NAME descriptor; with no sort
            // given, "first" is whichever match the lookup returns first.
            var list = actfwk.Lookups.LookupCompaniesReplace(companyName, OperatorEnum.Equals, fdCompanyName)
                .GetCompanies(null);
            if (list != null && list.Count > 0) return list[0];
            return null;
        }

        public Act.Framework.Companies.Company getCompany(Act.Framework.Companies.CompanyFieldDescriptor fd, string fieldValue)
        {
            // Lookup by field value
            var list = actfwk.Lookups.LookupCompaniesReplace(fieldValue, OperatorEnum.Equals, fd)
                .GetCompanies(null);
            if (list != null && list.Count > 0) return list[0];
            return null;
        }

        public Act.Framework.Companies.Company getLinkedCompany(Act.Framework.Contacts.Contact c)
        {
            Act.Framework.Companies.Company comp = null;

            // Guid.Empty means the contact has no linked company, so null is returned without a
            // query.
            if (c.CompanyID != Guid.Empty)
            {
                Act.Framework.Companies.CompanyList list = actfwk.Companies.GetCompaniesByID(SortBy_CompanyName, new Guid[] { c.CompanyID });
                if (list != null && list.Count > 0) return list[0];
            }

            return comp;
        }

        public Act.Framework.Companies.CompanyList lookupCompanies(string fieldName, string fieldValue, OperatorEnum operater = OperatorEnum.Equals, string sortByFieldName = null)
            => lookupCompanies(getCompanyFieldDescriptor(fieldName), fieldValue, operater, sortByFieldName);

        public Act.Framework.Companies.CompanyList lookupCompanies(Act.Framework.Companies.CompanyFieldDescriptor fd, string fieldValue, OperatorEnum operater = OperatorEnum.Equals, string sortByFieldName = null)
        {
            // Without sortByFieldName, results are sorted by company name ascending.
            SortCriteria[] sortBy = (sortByFieldName != null) ? new SortCriteria[] { new SortCriteria((this.getFieldDescriptor(sortByFieldName)), ListSortDirection.Ascending) } : SortBy_CompanyName;

            // Lookup by value
            var list = actfwk.Lookups.LookupCompaniesReplace(fieldValue, operater, fd)
                .GetCompanies(sortBy);

            return list;
        }

        /// <summary>
        /// Returns companies whose field matches any of the given values, or null if the field or
        /// its criteria column cannot be resolved.
        /// </summary>
        public Act.Framework.Companies.CompanyList getCompanies(string fieldName, string[] fieldValues, OperatorEnum operater = OperatorEnum.Equals, string sortByFieldName = null)
        {
            var fd = getCompanyFieldDescriptor(fieldName);
            if (fd != null)
            {

                var c = actfwk.Lookups.GetCriteriaColumn(fd);
                if (c != null)
                {
                    var lc = new List<Criteria>();
                    foreach (var val in fieldValues)
                    {
                        // Each value becomes its own criterion joined by Or, for example ["A",
                        // "B"] gives field = A Or field = B.
                        lc.Add(new Criteria(LogicalOperator.Or, 0, 0, c, operater, val));
                    }
                    // An empty fieldValues array leaves no criteria, so null is returned; a null
                    // array throws in the foreach.
                    if (lc.Count > 0)
                    {
                        SortCriteria[] sortBy = (sortByFieldName != null) ? new SortCriteria[] { new SortCriteria((this.getFieldDescriptor(sortByFieldName)), ListSortDirection.Ascending) } : SortBy_CompanyName;
                        // The last criterion must not join onto anything further, so its operator
                        // is reset to Nothing.
                        lc[lc.Count - 1].LogicalOperator = LogicalOperator.Nothing;
                        var list = actfwk.Lookups.LookupCompaniesReplace(lc.ToArray())
                                    .GetCompanies(sortBy);

                        return list;
                    }
                }
            }
            return null;
        }

        public Act.Framework.Companies.CompanyList lookupCompanies_DateRange(string fieldName, DateTime? fromDate, DateTime? toDate, string sortByFieldName = null)
            => lookupCompanies_DateRange(getCompanyFieldDescriptor(fieldName), fromDate, toDate, sortByFieldName);

        /// <summary>
        /// A bound that is left null means that side is open; when both are null no criteria are
        /// built and null is returned.
        /// </summary>
        public Act.Framework.Companies.CompanyList lookupCompanies_DateRange(Act.Framework.Companies.CompanyFieldDescriptor fd, DateTime? fromDate, DateTime? toDate, string sortByFieldName = null)
        {
            if (fd != null)
            {
                var c = actfwk.Lookups.GetCriteriaColumn(fd);
                Criteria[] lc = null;
                // Dates are passed to the lookup as text in day/month/year order with a 12-hour
                // clock and AM/PM marker.
                if (fromDate.HasValue && !toDate.HasValue)
                    lc = new Criteria[] { new Criteria(LogicalOperator.Nothing, 0, 0, c, OperatorEnum.GreaterThanOrEqual, fromDate.Value.ToString("dd/MM/yyyy hh:mmtt")) };
                else if (!fromDate.HasValue && toDate.HasValue)
                    lc = new Criteria[] { new Criteria(LogicalOperator.Nothing, 0, 0, c, OperatorEnum.LessThanOrEqual, toDate.Value.ToString("dd/MM/yyyy hh:mmtt")) };
                else if (fromDate.HasValue && toDate.HasValue)
                {
                    // Only when both bounds are the same moment is a single Equals match made.
                    if (fromDate.Value == toDate.Value)
                        lc = new Criteria[] { new Criteria(LogicalOperator.Nothing, 0, 0, c, OperatorEnum.Equals, fromDate.Value.ToString("dd/MM/yyyy hh:mmtt")) };
                    else
                        lc = new Criteria[] {   new Criteria(LogicalOperator.And, 0, 0, c, OperatorEnum.GreaterThanOrEqual, fromDate.Value.ToString("dd/MM/yyyy hh:mmtt")),
                                            new Criteria(LogicalOperator.Nothing, 0, 0, c, OperatorEnum.LessThanOrEqual, toDate.Value.ToString("dd/MM/yyyy hh:mmtt")) }; 
                }
                // lc is null only when neither bound was given.
                if (lc != null)
                {
                    SortCriteria[] sortBy = (sortByFieldName != null) ? new SortCriteria[] { new SortCriteria((this.getFieldDescriptor(sortByFieldName)), ListSortDirection.Ascending) } : SortBy_CompanyName;
                    var list = actfwk.Lookups.LookupCompaniesReplace(lc)
                                .GetCompanies(sortBy);

                    return list;
                }
            }
            return null;
        }

        /// <summary>
        /// Inclusive of editDate, open-ended on the upper side, and ordered by Edit Date ascending.
        /// </summary>
        public Act.Framework.Companies.CompanyList getCompanies_EditedAfter(DateTime editDate) => lookupCompanies_DateRange(getCompanyFieldDescriptor("Edit Date"), editDate, null, "Edit Date");

        public Act.Framework.Companies.Company new_Company(string _CompanyName)
        {
            var c = actfwk.Companies.CreateCompany();
            c.Name = _CompanyName;
            // Update is called before the company is returned, so the name change has already gone
            // through that call.
            c.Update();
            return c;
        }

        /// <summary>
        /// Sort by Company Name
        /// </summary>
        public SortCriteria[] SortBy_CompanyName
        {
            // Builds a new array on every read, so callers may change it without affecting later
            // reads.
            get
            {
                Act.Framework.Companies.CompanyFieldDescriptor fd = fdCompanyName;
                return new SortCriteria[] { new SortCriteria((fd), ListSortDirection.Ascending) };
            }
        }

        /// <summary>
        /// Sort by Create Date Ascending
        /// </summary>
        public SortCriteria[] SortBy_CreateDate
        {
            get
            {
                return new SortCriteria[] { new SortCriteria(getFieldDescriptor("Create Date"), ListSortDirection.Ascending) };
            }
        }

        /// <summary>
        /// Static and not readonly, so the value is shared by all instances and can be reassigned
        /// at run time.
        /// </summary>
        public static string MenuURN= "act-ui://com.act/application/menu/companies/";
    }
}

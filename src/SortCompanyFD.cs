/*
 * Orders company field descriptors by DisplayName using culture-sensitive string comparison; a
 * pair that == reports equal returns 0 without reading names.
 */
using Act.Framework;
using Act.Framework.Companies;
using System.Collections.Generic;

namespace IxviVex
{
    class SortCompanyFD : IComparer<CompanyFieldDescriptor>
    {
        int IComparer<CompanyFieldDescriptor>.Compare(CompanyFieldDescriptor x, CompanyFieldDescriptor y)
        {
            if (x == y) return 0;
            return x.DisplayName.CompareTo(y.DisplayName);
        }
    }
}

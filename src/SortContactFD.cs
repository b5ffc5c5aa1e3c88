/*
 * Orders contact field descriptors by DisplayName with culture-sensitive comparison; a pair that
 * == reports equal gives 0 before DisplayName is read.
 */
using Act.Framework;
using Act.Framework.Contacts;
using System.Collections.Generic;

namespace IxviVex
{
    class SortContactFD : IComparer<ContactFieldDescriptor>
    {
        int IComparer<ContactFieldDescriptor>.Compare(ContactFieldDescriptor x, ContactFieldDescriptor y)
        {
            if (x == y) return 0;
            return x.DisplayName.CompareTo(y.DisplayName);
        }
    }
}

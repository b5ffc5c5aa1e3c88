/*
 * Orders mutable entity field descriptors by DisplayName with culture-sensitive comparison; a pair
 * equal under == returns 0 early, otherwise x's DisplayName must be non-null.
 */
using Act.Framework;
using Act.Framework.MutableEntities;
using System.Collections.Generic;

namespace IxviVex
{
    class SortMutableEntityFD : IComparer<MutableEntityFieldDescriptor>
    {
        int IComparer<MutableEntityFieldDescriptor>.Compare(MutableEntityFieldDescriptor x, MutableEntityFieldDescriptor y)
        {
            if (x == y) return 0;
            return x.DisplayName.CompareTo(y.DisplayName);
        }
    }
}

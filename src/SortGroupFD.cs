/*
 * Sorts group field descriptors by DisplayName, culture-sensitively; a pair equal under == returns
 * 0 without comparing names.
 */
using Act.Framework;
using Act.Framework.Groups;
using System.Collections.Generic;

namespace IxviVex
{
    class SortGroupFD : IComparer<GroupFieldDescriptor>
    {
        int IComparer<GroupFieldDescriptor>.Compare(GroupFieldDescriptor x, GroupFieldDescriptor y)
        {
            if (x == y) return 0;
            return x.DisplayName.CompareTo(y.DisplayName);
        }
    }
}

/*
 * Pairs a display name with any value for list controls. Equality, hashing, ToString and the
 * comparer all use the name alone and ignore the value.
 */
using System;
using System.Collections.Generic;

namespace IxviVex
{
    public class ListItem
    {
        public string _Name;
        public object _Value;

        public string Display { get { return _Name; } }
        public string Name { get { return _Name; } }
        public object Val { get { return _Value; } }
        public object Value { get { return _Value; } }

        public ListItem(string name, object val)
        {
            _Name = name;
            _Value = val;
        }

        public override string ToString()
        {
            return _Name;
        }

        public override int GetHashCode()
        {
            // Taken from the display name, as Equals is, so equal items share a hash code.
            return Display == null ? 0 : Display.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            ListItem other = obj as ListItem;
            // A null argument or any object that is not a ListItem is never equal. Two items whose
            // names are both null compare equal.
            if (other == null) return false;
            else return Display == other.Display;
        }
    }

    internal class sortListItems : IComparer<ListItem>
    {
        public int Compare(ListItem x, ListItem y)
        {
            // Sorts by the name using the current culture's string comparison. The first item's
            // name must be non-null, or this throws.
            return x.Display.CompareTo(y.Display);
        }
    }
}

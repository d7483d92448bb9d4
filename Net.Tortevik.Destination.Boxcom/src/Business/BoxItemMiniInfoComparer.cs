/*
 * Treats two items as equal when their names match exactly, case-sensitive and ordinal, ignoring
 * type and id. Null or empty names hash to 0, which keeps the hash consistent with Equals.
 */
using System.Collections.Generic;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    internal class BoxItemMiniInfoComparer : IEqualityComparer<BoxItemMiniInfo>
    {
        public bool Equals(BoxItemMiniInfo x, BoxItemMiniInfo y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                return false;
            return x.Name == y.Name;
        }

        public int GetHashCode(BoxItemMiniInfo obj)
        {
            if (string.IsNullOrEmpty(obj.Name))
                return 0;
            var result = obj.Name.GetHashCode();
            return result;
        }
    }
}

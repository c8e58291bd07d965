using System;
using System.Collections.Generic;

namespace lornelix.Settings
{
    /// <summary>
    /// Checks for value equality (instead of reference equality as decribed by
    /// EqualityComparer{SettingKey}.Default). This is provided as default so that
    /// developers don't accidentially use EqualityComparer{SettingKey}.Default - in this
    /// case, the consequences are not as critical since there's only one instance
    /// of each setting key in the whole system.
    /// </summary>
    public class SettingKeyValueEqualityComparer : IEqualityComparer<ISettingKey>
    {
        private readonly StringComparer _idStringComparer;
        private readonly IEqualityComparer<ISettingCategory> _categoryComparer;

        public SettingKeyValueEqualityComparer(StringComparer idStringComparer, IEqualityComparer<ISettingCategory> categoryComparer)
        {
            _idStringComparer = idStringComparer;
            _categoryComparer = categoryComparer;
        }

        public SettingKeyValueEqualityComparer(StringComparer idStringComparer)
            : this(idStringComparer, new SettingCategoryValueEqualityComparer())
        {
        }

        public SettingKeyValueEqualityComparer()
            : this(StringComparer.OrdinalIgnoreCase, new SettingCategoryValueEqualityComparer())
        {
        }

        public bool Equals(ISettingKey x, ISettingKey y)
        {
            if (!ReferenceEquals(x, y))
            {
                if (x == null || y == null)
                    return false;
                // Keys are equal when both the id and the category match. The id and category
                // comparers must agree with GetHashCode.
                if (!_idStringComparer.Equals(x.Id, y.Id))
                    return false;
                if (!_categoryComparer.Equals(x.Category, y.Category))
                    return false;
            }
            return true;
        }

        public int GetHashCode(ISettingKey obj)
        {
            if (obj == null)
                return 0;
            // Each part is hashed with the same comparer used by Equals, so keys that differ only
            // in case hash alike under the default OrdinalIgnoreCase comparer.
            return HashCodeHelper.CombineHashCodes(
                _idStringComparer.GetHashCode(obj.Id),
                _categoryComparer.GetHashCode(obj.Category));
        }
    }
}

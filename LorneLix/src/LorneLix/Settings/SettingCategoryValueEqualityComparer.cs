/*
 * Compares setting categories by their Id alone, using a supplied string comparer that defaults to
 * ordinal, case-insensitive comparison, so 'Setting' and 'SETTING' count as one category.
 */
using System;
using System.Collections.Generic;

namespace lornelix.Settings
{
    public class SettingCategoryValueEqualityComparer : IEqualityComparer<ISettingCategory>
    {
        private readonly StringComparer _idStringComparer;

        public SettingCategoryValueEqualityComparer(StringComparer idStringComparer)
        {
            _idStringComparer = idStringComparer;
        }

        public SettingCategoryValueEqualityComparer()
            : this(StringComparer.OrdinalIgnoreCase)
        {
        }

        public bool Equals(ISettingCategory x, ISettingCategory y)
        {
            // The same reference, including two nulls, is equal without looking at Id.
            if (!ReferenceEquals(x, y))
            {
                if (x == null || y == null)
                    return false;
                if (!_idStringComparer.Equals(x.Id, y.Id))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Hashes the Id with the same comparer Equals uses, so categories that compare equal also
        /// hash equally; null hashes to 0.
        /// </summary>
        public int GetHashCode(ISettingCategory obj)
        {
            if (obj == null)
                return 0;
            return _idStringComparer.GetHashCode(obj.Id);
        }
    }
}

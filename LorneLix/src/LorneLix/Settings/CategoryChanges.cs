/*
 * Describes changes to settings. SettingChange pairs a key, the kind of change and the setting.
 * SettingCategoryChange groups changes under one category. SettingChangeType is a fixed set of
 * three change kinds, each backed by a SettingChangeTypeEnumeration value. Every property has a
 * private setter, so values cannot be changed from outside once assigned.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace lornelix.Settings
{
    public sealed class SettingCategoryChange<T>
    {
        public SettingCategory<T> Category { get; private set; }

        /// <summary>
        /// A list of setting changes.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public IEnumerable<SettingChange<T>> Changes { get; private set; }
    }

    public sealed class SettingChange<T>
    {
        /// <summary>
        /// Stores the arguments as given with no checks, so any of them may be null.
        /// </summary>
        public SettingChange(ISettingKey<T> key, SettingChangeType settingChangeType, ISetting<T> setting)
        {
            Key = key;
            SettingChangeType = settingChangeType;
            Setting = setting;
        }

        public ISettingKey<T> Key { get; private set; }

        public SettingChangeType SettingChangeType { get; private set; }

        public ISetting<T> Setting { get; private set; }
    }

    public sealed class SettingChangeType : lornelix.Enumerations.Enumeration<SettingChangeType, SettingChangeTypeEnumeration>
    {
        /// <summary>
        /// The constructor is private and the class is sealed, so Added, Updated and Deleted below
        /// are the only instances this code can create.
        /// </summary>
        private SettingChangeType(SettingChangeTypeEnumeration value, string displayName)
            : base(value, displayName)
        {
        }

        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SettingChangeType Added = new SettingChangeType(SettingChangeTypeEnumeration.Added, "Added");

        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SettingChangeType Updated = new SettingChangeType(SettingChangeTypeEnumeration.Updated, "Updated");

        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly SettingChangeType Deleted = new SettingChangeType(SettingChangeTypeEnumeration.Deleted, "Deleted");
    }
}

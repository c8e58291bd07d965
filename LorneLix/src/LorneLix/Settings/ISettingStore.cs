/*
 * Disposable setting store covering change subscriptions, reads, locks, adds, updates, deletes and
 * default security per key, all through typed ISettingKey<T> and ISettingCategory<T> so values
 * come back as T. Writes come in pairs, one taking the key directly and one taking an
 * ISettingLockToken<T> obtained from GetLock or TryGetLock. Reads come in normal and
 * permission-bypassing forms.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using lornelix.Security;

namespace lornelix.Settings
{
    public interface ISettingStore : IDisposable
    {
        /// <summary>
        /// These registration overloads take a SynchronizationContext for callbacks, while the pair
        /// below do not; each hands back an IDisposable for the registration.
        /// </summary>
        IDisposable RegisterForSettingChange<T>(ISettingKey<T> key, Action<SettingChange<T>> settingChangedCallback, SynchronizationContext synchronizationContext);
        IDisposable RegisterForCategoryChange<T>(ISettingCategory<T> category, Action<IEnumerable<SettingChange<T>>> settingCategoryChangedCallback, SynchronizationContext synchronizationContext);

        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        IDisposable RegisterForSettingChange<T>(ISettingKey<T> key, Action<SettingChange<T>> settingChangedCallback);

        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        IDisposable RegisterForCategoryChange<T>(ISettingCategory<T> category, Action<IEnumerable<SettingChange<T>>> settingCategoryChangedCallback);

        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        IEnumerable<ISetting<T>> GetSettingsForCategory<T>(ISettingCategory<T> category); //returns all settings in the category filtered for what you can read.

        /// <summary>
        /// TryGetSetting wraps the result in IMaybe, while GetSetting returns ISetting&lt;T&gt;
        /// directly.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        IMaybe<ISetting<T>> TryGetSetting<T>(ISettingKey<T> key);

        ISetting<T> GetSetting<T>(ISettingKey<T> key);

        /// <summary>
        /// GetLock returns the token directly; TryGetLock instead returns it inside a
        /// DisposableMaybe.
        /// </summary>
        ISettingLockToken<T> GetLock<T>(ISettingKey<T> key);

        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        DisposableMaybe<ISettingLockToken<T>> TryGetLock<T>(ISettingKey<T> key);

        /// <summary>
        /// Each add form returns an ISetting&lt;T&gt;, and each takes name, value, security
        /// information and tags alongside the key or lock token.
        /// </summary>
        ISetting<T> AddSetting<T>(ISettingKey<T> key, string name, T value, ISecurityInformation securityInformation, IEnumerable<ISettingTag> tags);
        ISetting<T> AddSetting<T>(ISettingLockToken<T> lockToken, string name, T value, ISecurityInformation securityInformation, IEnumerable<ISettingTag> tags);

        ISetting<T> AddOrUpdateSetting<T>(ISettingKey<T> key, string name, T value, ISecurityInformation securityInformation, IEnumerable<ISettingTag> tags);
        ISetting<T> AddOrUpdateSetting<T>(ISettingLockToken<T> lockToken, string name, T value, ISecurityInformation securityInformation, IEnumerable<ISettingTag> tags);

        /// <summary>
        /// The setting is passed by ref, so the implementation can replace the caller's reference
        /// with a different ISetting&lt;T&gt;.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId = "1#")]
        void UpdateSetting<T>(ISettingLockToken<T> lockToken, ref ISetting<T> setting);

        void DeleteSetting<T>(ISetting<T> setting);

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        ISecurityInformation GetDefaultSecurityInformation<T>(ISettingKey<T> key);

        //Bypassing permissions areas:
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        IEnumerable<ISetting<T>> GetSettingsForCategoryBypassingPermissions<T>(ISettingCategory<T> category);
        
        ISetting<T> GetSettingBypassingPermissions<T>(ISettingKey<T> key);
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using lornelix.Disposables;
using lornelix.Security;
using lornelix.Settings.Configuration;

namespace lornelix.Settings
{
    /// <summary>
    /// Overlays a read-only ResourceSettingStore on a writable base store. Reads consult the
    /// resource store first, so a key present in both always resolves to the resource copy; writes
    /// always go to the base store.
    /// </summary>
    public class ResourceAugmentedSettingStore : ISettingStore, IDisposable
    {
        private readonly ResourceSettingStore _readonlyResourceSettingStore;
        private readonly ISettingStore _baseStore;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="readonlyResourceSettingStore">This is the setting store that our setting's will pull from</param>
        /// <param name="baseStore">setting changes will be forwarded to this setting store</param>
        public ResourceAugmentedSettingStore(ResourceSettingStore readonlyResourceSettingStore, ISettingStore baseStore)
        {
            _readonlyResourceSettingStore = readonlyResourceSettingStore;
            _baseStore = baseStore;
        }

        #region IDisposable Members

        /// <summary>
        /// Owns both stores: disposing this disposes the base store first, then the resource store.
        /// </summary>
        public void Dispose()
        {
            _baseStore.Dispose();
            _readonlyResourceSettingStore.Dispose();
        }

        #endregion

        public ISetting<T> AddOrUpdateSetting<T>(ISettingLockToken<T> lockToken, string name, T value, ISecurityInformation securityInformation, IEnumerable<ISettingTag> tags)
        {
            // Adds and updates bypass the resource store entirely, so a value written here for a
            // key that also exists in resources stays hidden behind the resource copy on reads.
            return _baseStore.AddOrUpdateSetting(lockToken, name, value, securityInformation, tags);
        }

        public ISetting<T> AddOrUpdateSetting<T>(ISettingKey<T> key, string name, T value, ISecurityInformation securityInformation, IEnumerable<ISettingTag> tags)
        {
            return _baseStore.AddOrUpdateSetting(key, name, value, securityInformation, tags);
        }

        public ISetting<T> AddSetting<T>(ISettingLockToken<T> lockToken, string name, T value, ISecurityInformation securityInformation, IEnumerable<ISettingTag> tags)
        {
            return _baseStore.AddSetting(lockToken, name, value, securityInformation, tags);
        }

        public ISetting<T> AddSetting<T>(ISettingKey<T> key, string name, T value, ISecurityInformation securityInformation, IEnumerable<ISettingTag> tags)
        {
            return _baseStore.AddSetting(key, name, value, securityInformation, tags);
        }

        /// <summary>
        /// Delete a setting, but only if it was not originally provided by the readonly resource setting store. If
        /// the setting was originally provided by the resource store, then the base store will not be impacted,
        /// and the store will be yielding the setting and it's data in the state in which it was provided by the
        /// resource store.
        /// </summary>
        /// <param name="setting"></param>
        /// <typeparam name="T"></typeparam>
        public void DeleteSetting<T>(ISetting<T> setting)
        {
            // The resource store is asked first. Its delete only demands delete permission and
            // removes nothing, so if that demand throws, the base store is never reached.
            _readonlyResourceSettingStore.DeleteSetting(setting);
            _baseStore.DeleteSetting(setting);
        }

        /// <summary>
        /// Get default security information for a setting. If the key is found in the resources, then
        /// use that security information, otherwise get it from the base store.
        /// </summary>
        /// <param name="key"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public ISecurityInformation GetDefaultSecurityInformation<T>(ISettingKey<T> key)
        {
            var resourceSetting = _readonlyResourceSettingStore.TryGetSetting(key);
            if (resourceSetting.HasValue)
                return resourceSetting.Value.SecurityInformation;
            
            return _baseStore.GetDefaultSecurityInformation(key);
        }

        /// <summary>
        /// Get lock without attemtping to bypass permissions. If the key is found in the resources, the
        /// lock is requested from the resource store, otherwise from the underlying store.
        /// </summary>
        /// <param name="key"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public ISettingLockToken<T> GetLock<T>(ISettingKey<T> key)
        {
            // The resource store's GetLock always throws NotSupportedException, so any key present
            // in resources can never be locked through this method.
            if (_readonlyResourceSettingStore.TryGetSetting(key).HasValue)
                return _readonlyResourceSettingStore.GetLock(key);

            return _baseStore.GetLock(key);
        }


        /// <summary>
        /// Fetches a setting from the resource store first. If key does not exist there, we'll fetch
        /// from the underlying store.
        /// </summary>
        /// <param name="key"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public ISetting<T> GetSetting<T>(ISettingKey<T> key)
        {
            var resourceSetting = _readonlyResourceSettingStore.TryGetSetting(key);
            if (resourceSetting.HasValue)
                return resourceSetting.Value;
            
            return _baseStore.GetSetting(key);
        }

        /// <summary>
        /// Fetches a setting from the resource store first. If key does not exist there, we'll fetch
        /// from the underlying store.
        /// </summary>
        /// <param name="key"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public ISetting<T> GetSettingBypassingPermissions<T>(ISettingKey<T> key)
        {
            try
            {
                // The resource store raises SettingNotFoundException for keys it does not hold;
                // only that exception falls through to the base store, and any other exception
                // propagates.
                return _readonlyResourceSettingStore.GetSettingBypassingPermissions(key);
            }
            catch (Exceptions.SettingNotFoundException)
            {
                // we're fine with this
            }
            return _baseStore.GetSettingBypassingPermissions(key);
        }


        /// <summary>
        /// Fetches a setting from the resource store first. If key does not exist there, we'll fetch
        /// from the underlying store.
        /// </summary>
        /// <param name="category"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public IEnumerable<ISetting<T>> GetSettingsForCategory<T>(ISettingCategory<T> category)
        {
            // Results are concatenated without removing duplicates, so a key present in both
            // stores appears twice, with the resource copy first.
            return _readonlyResourceSettingStore.GetSettingsForCategory(category).Concat(
                _baseStore.GetSettingsForCategory(category));
        }

        public IEnumerable<ISetting<T>> GetSettingsForCategoryBypassingPermissions<T>(ISettingCategory<T> category)
        {
            return _readonlyResourceSettingStore.GetSettingsForCategoryBypassingPermissions(category).Concat(
                _baseStore.GetSettingsForCategoryBypassingPermissions(category));
        }

        /// <summary>
        /// Callbacks for both stores
        /// </summary>
        /// <param name="category"></param>
        /// <param name="settingCategoryChangedCallback"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public IDisposable RegisterForCategoryChange<T>(ISettingCategory<T> category, Action<IEnumerable<SettingChange<T>>> settingCategoryChangedCallback)
        {
            // The same callback is registered with both stores, so it can fire from either one.
            // The composite disposes the subscriptions in the order they were registered.
            var disposable1 = _readonlyResourceSettingStore.RegisterForCategoryChange(category, settingCategoryChangedCallback);
            var disposable2 = _baseStore.RegisterForCategoryChange(category, settingCategoryChangedCallback);
            return new CompositeDisposable(DisposeOrder.InOrder, disposable1, disposable2);
        }


        public IDisposable RegisterForCategoryChange<T>(ISettingCategory<T> category, 
            Action<IEnumerable<SettingChange<T>>> settingCategoryChangedCallback, 
            System.Threading.SynchronizationContext synchronizationContext)
        {
            var disposable1 = _readonlyResourceSettingStore.RegisterForCategoryChange(category, settingCategoryChangedCallback, synchronizationContext);
            var disposable2 = _baseStore.RegisterForCategoryChange(category, settingCategoryChangedCallback, synchronizationContext);
            return new CompositeDisposable(DisposeOrder.InOrder, disposable1, disposable2);
        }

        public IDisposable RegisterForSettingChange<T>(ISettingKey<T> key, Action<SettingChange<T>> settingChangedCallback)
        {
            var disposable1 = _readonlyResourceSettingStore.RegisterForSettingChange(key, settingChangedCallback);
            var disposable2 = _baseStore.RegisterForSettingChange(key, settingChangedCallback);
            return new CompositeDisposable(DisposeOrder.InOrder, disposable1, disposable2);
        }

        public IDisposable RegisterForSettingChange<T>(ISettingKey<T> key, Action<SettingChange<T>> settingChangedCallback, System.Threading.SynchronizationContext synchronizationContext)
        {
            var disposable1 = _readonlyResourceSettingStore.RegisterForSettingChange(key, settingChangedCallback, synchronizationContext);
            var disposable2 = _baseStore.RegisterForSettingChange(key, settingChangedCallback, synchronizationContext);
            return new CompositeDisposable(DisposeOrder.InOrder, disposable1, disposable2);
        }


        /// <summary>
        /// Try to acquire a lock using the configured permissions. If the key is found in the resources lookup table,
        /// then the lock is requested from the resource store, otherwise the lock will need to be obtained
        /// from the base store.
        /// </summary>
        /// <param name="key"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public DisposableMaybe<ISettingLockToken<T>> TryGetLock<T>(ISettingKey<T> key)
        {
            // Follows the same routing as GetLock: a key found in resources never falls back to
            // the base store for its lock.
            if (_readonlyResourceSettingStore.TryGetSetting(key).HasValue)
                return _readonlyResourceSettingStore.TryGetLock(key);

            return _baseStore.TryGetLock(key);
        }

        /// <summary>
        /// Try to find a setting without attempting to bypass permissions. If key is found in the resource store,
        /// we'll use that. Otherwise we'll use the underlying store.
        /// </summary>
        /// <param name="key"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public IMaybe<ISetting<T>> TryGetSetting<T>(ISettingKey<T> key)
        {
            var resourceSetting = _readonlyResourceSettingStore.TryGetSetting(key);
            if (resourceSetting.HasValue)
                return resourceSetting;
                
            return _baseStore.TryGetSetting(key);
        }

        /// <summary>
        /// This should only be called by the lock token. Since the only setting we'll get here is if our
        /// resource store doesn't contain the setting key, we won't be expecting to find it here.
        /// </summary>
        /// <param name="lockToken"></param>
        /// <param name="setting"></param>
        /// <typeparam name="T"></typeparam>
        public void UpdateSetting<T>(ISettingLockToken<T> lockToken, ref ISetting<T> setting)
        {
            // Always forwarded to the base store; resource-backed keys cannot reach this method
            // because locks for them are never granted.
            _baseStore.UpdateSetting(lockToken, ref setting);
        }
    }
}

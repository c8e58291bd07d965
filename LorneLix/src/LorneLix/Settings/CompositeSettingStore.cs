/*
 * Routes every setting-store call to one of several inner stores, chosen per key or per category
 * from the store id that UseSettingStore writes into the configuration's extended properties.
 * GetSettingStoreForKey and GetSettingStoreForCategory read that id back through
 * ISettingStoreConfiguration; a missing or non-string id sends the call to the default store.
 * Calls that take a lock token or an existing setting route by its Key, so they reach the same
 * store as the key did while that key's configuration stays the same.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using lornelix.Security;
using lornelix.Settings.Configuration;

namespace lornelix.Settings
{
    public static class CompositeSettingStoreConfigurationExtensions
    {
        public static ISettingConfigurator UseSettingStore(this ISettingConfigurator config, string settingStoreId)
        {
            // The literal must match SettingStoreIdKey exactly, otherwise configured ids are never
            // found and every key falls back to the default store.
            return config.WithExtendedProperty("CompositeSettingStore.StoreId", settingStoreId); 
        }
    }

    public class CompositeSettingStore : ISettingStore
    {
        /// <summary>
        /// Extended-property name holding the chosen store id; read back by both routing helpers.
        /// </summary>
        public const string SettingStoreIdKey = "CompositeSettingStore.StoreId";
        private readonly ISettingStore _defaultSettingStore;
        private readonly IDictionary<string, ISettingStore> _settingStores;
        private readonly ISettingStoreConfiguration _configuration;

        public CompositeSettingStore(ISettingStore defaultSettingStore, IDictionary<string, ISettingStore> settingStoreIdMappings, ISettingStoreConfiguration configuration)
        {
            _defaultSettingStore = defaultSettingStore;
            // Copies the mappings so later edits to the caller's dictionary do not change routing;
            // the copy uses the default string comparer, so ids match case-sensitively even if the
            // source dictionary ignored case.
            _settingStores = new Dictionary<string, ISettingStore>(settingStoreIdMappings.ToDictionary(s => s.Key, s => s.Value));
            _configuration = configuration;
        }

        #region ISettingStore

        public ISettingStoreConfiguration Configuration
        {
            get { return _configuration; }
        }

        /// <summary>
        /// Picks the store for one key: with the key configured as "db" and mappings containing
        /// "db", the "db" store is returned; with no id the default store is returned; with an id
        /// absent from the mappings the dictionary indexer throws KeyNotFoundException.
        /// </summary>
        private ISettingStore GetSettingStoreForKey<T>(ISettingKey<T> key)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            var storeId = Configuration.GetConfigurationForKey(key)[SettingStoreIdKey] as string;
            if (storeId != null)
                return _settingStores[storeId];
            return _defaultSettingStore;
        }

        private ISettingStore GetSettingStoreForCategory<T>(ISettingCategory<T> category)
        {
            if (category == null)
                throw new ArgumentNullException("category");

            // A category reads its own configuration, so it may route to a different store than
            // the keys it contains.
            var storeId = Configuration.GetConfigurationForCategory(category)[SettingStoreIdKey] as string;
            if (storeId != null)
                return _settingStores[storeId];
            return _defaultSettingStore;
        }

        /// <summary>
        /// The subscription is made on the chosen inner store, so the returned IDisposable is that
        /// store's handle.
        /// </summary>
        public IDisposable RegisterForSettingChange<T>(ISettingKey<T> key, Action<SettingChange<T>> settingChangedCallback, SynchronizationContext synchronizationContext)
        {
            return GetSettingStoreForKey(key).RegisterForSettingChange(key, settingChangedCallback, synchronizationContext);
        }

        public IDisposable RegisterForCategoryChange<T>(ISettingCategory<T> category, Action<IEnumerable<SettingChange<T>>> settingCategoryChangedCallback, SynchronizationContext synchronizationContext)
        {
            return GetSettingStoreForCategory(category).RegisterForCategoryChange(category, settingCategoryChangedCallback, synchronizationContext);
        }

        public IDisposable RegisterForSettingChange<T>(ISettingKey<T> key, Action<SettingChange<T>> settingChangedCallback)
        {
            return GetSettingStoreForKey(key).RegisterForSettingChange(key, settingChangedCallback);
        }

        public IDisposable RegisterForCategoryChange<T>(ISettingCategory<T> category, Action<IEnumerable<SettingChange<T>>> settingCategoryChangedCallback)
        {
            return GetSettingStoreForCategory(category).RegisterForCategoryChange(category, settingCategoryChangedCallback);
        }

        public IEnumerable<ISetting<T>> GetSettingsForCategory<T>(ISettingCategory<T> category)
        {
            return GetSettingStoreForCategory(category).GetSettingsForCategory(category);
        }

        public IMaybe<ISetting<T>> TryGetSetting<T>(ISettingKey<T> key)
        {
            return GetSettingStoreForKey(key).TryGetSetting(key);
        }

        public ISetting<T> GetSetting<T>(ISettingKey<T> key)
        {
            return GetSettingStoreForKey(key).GetSetting(key);
        }

        public ISettingLockToken<T> GetLock<T>(ISettingKey<T> key)
        {
            return GetSettingStoreForKey(key).GetLock(key);
        }

        public DisposableMaybe<ISettingLockToken<T>> TryGetLock<T>(ISettingKey<T> key)
        {
            return GetSettingStoreForKey(key).TryGetLock(key);
        }

        public ISetting<T> AddSetting<T>(ISettingKey<T> key, string name, T value, ISecurityInformation securityInformation, IEnumerable<ISettingTag> tags)
        {
            return GetSettingStoreForKey(key).AddSetting(key, name, value, securityInformation, tags);
        }

        public ISetting<T> AddSetting<T>(ISettingLockToken<T> lockToken, string name, T value, ISecurityInformation securityInformation, IEnumerable<ISettingTag> tags)
        {
            // A lock token routes by its Key, so a token from GetLock goes back to the store that
            // issued it; a null token fails with NullReferenceException rather than
            // ArgumentNullException.
            return GetSettingStoreForKey(lockToken.Key).AddSetting(lockToken, name, value, securityInformation, tags);
        }

        public void UpdateSetting<T>(ISettingLockToken<T> lockToken, ref ISetting<T> setting)
        {
            GetSettingStoreForKey(lockToken.Key).UpdateSetting(lockToken, ref setting);
        }

        public void DeleteSetting<T>(ISetting<T> setting)
        {
            // Deletion routes by the setting's own Key, as there is no separate key argument.
            GetSettingStoreForKey(setting.Key).DeleteSetting(setting);
        }

        public ISecurityInformation GetDefaultSecurityInformation<T>(ISettingKey<T> key)
        {
            return GetSettingStoreForKey(key).GetDefaultSecurityInformation(key);
        }

        public IEnumerable<ISetting<T>> GetSettingsForCategoryBypassingPermissions<T>(ISettingCategory<T> category)
        {
            // Permission-bypassing reads route exactly like the normal reads.
            return GetSettingStoreForCategory(category).GetSettingsForCategoryBypassingPermissions(category);
        }

        public ISetting<T> GetSettingBypassingPermissions<T>(ISettingKey<T> key)
        {
            return GetSettingStoreForKey(key).GetSettingBypassingPermissions(key);
        }
        public void Dispose()
        {
            // Only stores in the id mapping are disposed; the default store is not, and an
            // instance mapped under two ids is disposed twice.
            foreach (var settingStore in _settingStores.Values)
            {
                settingStore.Dispose();
            }
        }

        public ISetting<T> AddOrUpdateSetting<T>(ISettingKey<T> key, string name, T value, ISecurityInformation securityInformation, IEnumerable<ISettingTag> tags)
        {
            return GetSettingStoreForKey(key).AddOrUpdateSetting(key,name,value,securityInformation,tags);
        }

        public ISetting<T> AddOrUpdateSetting<T>(ISettingLockToken<T> lockToken, string name, T value, ISecurityInformation securityInformation, IEnumerable<ISettingTag> tags)
        {
            return GetSettingStoreForKey(lockToken.Key).AddOrUpdateSetting(lockToken, name, value, securityInformation, tags);
        }
        #endregion
    }
}

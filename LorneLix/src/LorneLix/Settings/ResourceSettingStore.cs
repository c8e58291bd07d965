/*
 * Serves settings read-only from manifest resources embedded in an assembly. At construction,
 * every resource name under the root path is mapped to a setting key, and that dictionary then
 * answers both single-key reads and category listings. The inherited StreamSettingStore parses
 * each resource stream into a setting. Writes end in NotSupportedException from
 * GetStreamForWriting, lock requests demand edit permission and then throw, and deletion only
 * demands delete permission without removing anything.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using lornelix.Security;
using lornelix.Settings.Configuration;
using lornelix.Settings.Exceptions;

namespace lornelix.Settings
{
    public class ResourceSettingStore : StreamSettingStore
    {
        private readonly Assembly _assembly;
        private readonly string _resourceRootPath;
        /// <summary>
        /// Maps each setting key to the manifest resource name it was built from; it is filled once
        /// in the constructor and not changed afterwards.
        /// </summary>
        private readonly Dictionary<ISettingKey, string> _resourceSettingKeys;
        /// <summary>
        /// Only the text before the first occurrence of this separator becomes the setting id.
        /// </summary>
        public static readonly string IdNameSeparator = "__";

        private static readonly ISecurityInformation ReadOnlyFilePermissions 
            = new UserIndependentSecurityInformation(true, false, false, false);

        /// <summary>
        /// Uses CreateKeyFromResourceName with the same root path to turn each resource name into a
        /// key.
        /// </summary>
        public ResourceSettingStore(Assembly assembly, string resourceRootPath,
            ISystemClock systemClock, ISettingStoreConfiguration config) 
            : this(assembly, resourceRootPath, systemClock, config, rn => CreateKeyFromResourceName(rn, resourceRootPath))
        { 

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="resourceRootPath"></param>
        /// <param name="systemClock"></param>
        /// <param name="config"></param>
        /// <param name="convertResourceNameToSettingKey"></param>
        public ResourceSettingStore(Assembly assembly, string resourceRootPath, 
            ISystemClock systemClock, ISettingStoreConfiguration config, 
            Func<string, ISettingKey> convertResourceNameToSettingKey)
            : base(Environment.MachineName, () => string.Empty, systemClock, config)
        {
            // The key dictionary below is built with ToDictionary, so two resources that convert
            // to equal keys make the constructor throw an ArgumentException; resource names
            // outside the root path are ignored.
            _assembly = assembly;
            _resourceRootPath = resourceRootPath;

            // Lets insert all the setting names in our resources over to memory for quick lookups
            _resourceSettingKeys = assembly.GetManifestResourceNames()
                .Where(rn => rn.StartsWith(resourceRootPath))
                .ToDictionary(rn => convertResourceNameToSettingKey(rn));
            
        }

        protected override Stream GetStreamForReading<T>(ISettingKey<T> key)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            string resourceName;
            // A key not built from one of the resources gives SettingNotFoundException, which
            // TryFindSettingByKey in the base class turns into a not-found result instead of a
            // logged error.
            if(! _resourceSettingKeys.TryGetValue(key, out resourceName))
                throw new SettingNotFoundException(key);

            return _assembly.GetManifestResourceStream(resourceName);
        }

        protected override Stream GetStreamForWriting<T>(ISettingKey<T> key)
        {
            // Adding and updating in StreamSettingStore both ask for a writing stream first, so
            // writes through this store end here.
            throw new NotSupportedException();
        }

        protected override List<ISettingKey<T>> GetSettingKeysForCategory<T>(ISettingCategory<T> category)
        {
            if (category == null)
                throw new ArgumentNullException("category");
            // Keys are stored untyped, so each matching one is rebuilt as a SettingKey<T> from its
            // category id and id to hand back typed keys.
            return _resourceSettingKeys.Keys
                .Where(k => k.Category.Equals((ISettingCategory)category))
                .Select(k => new SettingKey<T>(k.Category.Id, k.Id))
                .Cast<ISettingKey<T>>().ToList();
        }


        /// <summary>
        /// Strips the root path plus the period after it, takes the text up to the next period as
        /// the category id, splits the rest on IdNameSeparator and keeps the first part as the id.
        /// For root 'Root' and resource 'Root.Cat.Item__Extra' this gives category 'Cat' and id
        /// 'Item'; later periods stay in the id. A remainder with no period makes Substring throw
        /// ArgumentOutOfRangeException, and one that is empty or only separators reaches the format
        /// exception below.
        /// </summary>
        private static ISettingKey CreateKeyFromResourceName(string resourceName, string rootPath)
        {
            if (resourceName == null)
                throw new ArgumentNullException("resourceName");
            if (rootPath == null)
                throw new ArgumentNullException("rootPath");
            // Remove the root path
            // RootPath will look something like: 
            //      LorneLixCore.Resources.Settings
            // Our resource names will look something like:
            //      LorneLixCore.Resources.Settings.Setting.FancySettingName.gtr
            // We want to end up with:
            //      Setting__FancySettingName
            resourceName = resourceName.Substring(rootPath.Length+1);
            // The first period character is what seperates our categoryId from the rest.
            int periodIndex = resourceName.IndexOf('.');
            
            var category = new SettingCategory(resourceName.Substring(0, periodIndex));
            var idParts = resourceName.Substring(periodIndex+1).Split(new[]{IdNameSeparator}, StringSplitOptions.RemoveEmptyEntries);
            
            if( idParts.Length > 0)
                return new SettingKey(category, idParts[0]);

            throw new Exception(string.Format("resourceName '{0}' was not of the expected format.", resourceName));
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public override ISettingLockToken<T> GetLock<T>(ISettingKey<T> key)
        {
            // The permission demand comes before the throw, so if the demand fails, that failure
            // surfaces instead of NotSupportedException.
            DefaultSecurityInformation.CanEditSetting.Demand();
            
            // Locking the resource store is not supported.
            throw new NotSupportedException();
        }

        /// <summary>
        /// GetSettingFromStream passes this property to every setting it builds, so each resource
        /// setting shares this one static instance.
        /// </summary>
        protected override ISecurityInformation DefaultSecurityInformation
        {
            get
            {
                return ReadOnlyFilePermissions;
            }
        }

        protected override void AssertLockHeld<T>(ISettingLockToken<T> lockToken)
        {
            // GetLock never hands out a token, so no lock can be held here and every check fails.
            throw new SettingLockNotHeldException(lockToken.Key);
        }


        protected override void DeleteSettingInternal<T>(ISetting<T> setting)
        {
            // Only demands delete permission; no resource is removed, so the setting can still be
            // read afterwards.
            DefaultSecurityInformation.CanDeleteSetting.Demand();
        }
    }
}

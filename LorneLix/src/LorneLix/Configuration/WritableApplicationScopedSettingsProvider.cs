using lornelix.Diagnostics;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;


namespace LorneLix.Configuration
{
    // -------------------------------------------------------
    //
    // This is the class for the option to save application settings at Application scope.
    // 
    // -------------------------------------------------------
    public class WritableApplicationScopedSettingsProvider : LocalFileSettingsProvider, IDisposable
    {
        private static string _applicationScopedSettingsFilePath = string.Empty;
        private Mutex fileLockMutex;
        private const int mutexWaitTimeSeconds = 30;
        private XmlSerializer serializer;
        /// <summary>
        /// This key is read from the SettingsContext and its value is stored as the section name of
        /// each entry in the override file.
        /// </summary>
        private const string GROUP_NAME = "GroupName";
        private bool disposed;

        // -----------------------------------------------------------------------
        // Class constructor.
        // 
        // -----------------------------------------------------------------------
        public WritableApplicationScopedSettingsProvider()
            : base()
        {
        }

        // -----------------------------------------------------------------------
        // Lazy load mutex once per instance of this object. The same mutex is used across all instances. 
        // -----------------------------------------------------------------------
        protected Mutex FileLockMutex
        {
            get
            {
                if (fileLockMutex == null)
                {
                    // Every instance opens its own handle, but the fixed name makes them all the
                    // same system-wide mutex, so readers and writers in other processes on the
                    // machine are serialized on the override file as well. A Mutex is re-entrant
                    // for the owning thread, so SetPropertyValues can hold it and still call
                    // ReadSettingsFromDisk, which waits on it again; each WaitOne is matched by
                    // its own ReleaseMutex.
                    fileLockMutex = new Mutex(false, "WritableApplicationScopedSettingsProviderMutex");
                }

                return fileLockMutex;
            }
        }

        // -----------------------------------------------------------------------
        // Lazy load serializer once per instance of this object. The same serializer is used across all instances. 
        // -----------------------------------------------------------------------
        protected XmlSerializer Serializer
        {
            get
            {
                if (serializer == null)
                {
                    List<Type> knownTypes = new List<Type>
                    {
                        typeof(Setting),
                        typeof(object)
                    };

                    // Built once per instance and reused for every read and write of the
                    // List<Setting> file.
                    serializer = new XmlSerializer(typeof(List<Setting>), knownTypes.ToArray());
                }

                return serializer;
            }
        }

        public static string ApplicationScopedSettingsFilePathOverride { get; set; }

        // -----------------------------------------------------------------------
        // Gets the full path and name of the settings file. 
        //     Calculates path based on some assumptions about the application being used. 
        // -----------------------------------------------------------------------
        public static string ApplicationScopedSettingsFilePath
        {
            get
            {
                //If the path was overriden, then return that instead
                if (ApplicationScopedSettingsFilePathOverride.IsNotNull())
                {
                    return ApplicationScopedSettingsFilePathOverride;
                }

                // The computed path is cached in a static field, so it is worked out once per
                // AppDomain and shared by every instance.
                if (string.IsNullOrEmpty(_applicationScopedSettingsFilePath))
                {
                    string localApplicationDataPath = AssemblyHelpers.GetCommonApplicationDataDirectory();

                    Assembly assembly = Assembly.GetEntryAssembly();
                    if (assembly == null)
                    {
                        assembly = Assembly.GetExecutingAssembly();
                    }

                    if (assembly == null)
                    {
                        assembly = Assembly.GetCallingAssembly();
                    }

                    string filename = string.Empty;
                    if (assembly != null)
                    {
                        filename = Path.GetFileName(assembly.Location);
                    }

                    // The name is built from the file name of the entry assembly. For example,
                    // App.exe gives "override.App.exe.config" in the common data folder. With no
                    // assembly, the name becomes "override..config".
                    _applicationScopedSettingsFilePath = Path.Combine(localApplicationDataPath, string.Format(CultureInfo.InvariantCulture, "override.{0}.config", filename));
                }

                return _applicationScopedSettingsFilePath;
            }
        }

        // -----------------------------------------------------------------------
        // Called by the class that is deriving from this. 
        // 
        // -----------------------------------------------------------------------
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "obj")]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection properties)
        {
            GLog.Verbose("Reading Settings using base class implementation of LocalFileSettingsProvider.GetPropertyValues");

            // Base values are loaded first so the override file only has to patch them. When the
            // path is empty, the file is missing or unreadable, or any step throws, the base
            // values are returned unchanged.
            SettingsPropertyValueCollection result = base.GetPropertyValues(context, properties);

            string settingsFile = ApplicationScopedSettingsFilePath;
            if (string.IsNullOrEmpty(settingsFile))
            {
                //Apparently only occurs when application launched from Unmanaged Code, which should not happen in production.
                GLog.Warning("Application Scoped Settings file path not set.");
                return result;
            }

            GLog.Verbose("Reading previously saved Application Scoped Settings from [{0}].", settingsFile);

            try
            {
                List<Setting> settings = ReadSettingsFromDisk(settingsFile);
                if (settings == null)
                {
                    return result;
                }

                // With a group name in the context, only entries saved under that section apply.
                // Without one, entries from every section are matched by property name alone.
                if (context.ContainsKey(GROUP_NAME))
                {
                    settings = settings.Where(a => object.Equals(a.SectionName, context[GROUP_NAME])).ToList();
                }

                foreach (Setting setting in settings)
                {
                    try
                    {
                        SettingsPropertyValue value = result[setting.PropertyName];
                        // An entry whose property is not in the requested collection gives null
                        // and is skipped. One failing entry is logged and does not stop the
                        // others.
                        if (value != null)
                        {
                            object serializedValue = value.SerializedValue;
                            // The override replaces only the serialized form. Clearing
                            // Deserialized makes the next PropertyValue read deserialize it again
                            // instead of returning the value the base class already produced.
                            value.SerializedValue = setting.Value;
                            value.Deserialized = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        GLog.Warning(ex, "[{0}] occurred while attempting to override the value of the property [{1}] from section [{2}].", ex.GetType().Name, setting == null ? "UNKNOWN" : setting.PropertyName, setting == null ? "UNKNOWN" : setting.SectionName);
                    }
                }
            }
            catch (Exception ex)
            {
                GLog.Warning(ex, "[{0}] occurred while attempting to read application settings.", ex.GetType().Name);
            }

            return result;
        }

        // -----------------------------------------------------------------------
        // Called by the class that is deriving from this. 
        // Saves the settings to the file. 
        // 
        // -----------------------------------------------------------------------
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection values)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            GLog.Verbose("Saving Settings using base class implementation of LocalFileSettingsProvider.SetPropertyValues");

            // The base class save runs before the override file is handled. A timeout or error
            // later on is only logged, so the base save stands even when the override file is left
            // untouched.
            base.SetPropertyValues(context, values);

            string settingsFile = ApplicationScopedSettingsFilePath;
            if (string.IsNullOrEmpty(settingsFile))
            {
                //Apparently only occurs when application launched from Unmanaged Code, which should not happen in production.
                GLog.Warning("Application Scoped Settings file path not set.");
                return;
            }

            GLog.Verbose("Saving Application Scoped Settings to [{0}].", settingsFile);

            try
            {
                SettingsPropertyValueCollection valuesToSave = GetSettingsThatDifferFromBase(context, values);

                // This is null when the context has no group name, and the new entries are then
                // written with a null section.
                string sectionName = (string)context[GROUP_NAME];

                List<Setting> settings = new List<Setting>();
                foreach (SettingsPropertyValue value in valuesToSave)
                {
                    settings.Add(new Setting { SectionName = sectionName, PropertyName = value.Name, Value = value.SerializedValue });
                }

                // The wait is capped at mutexWaitTimeSeconds (30 s). On timeout nothing is written
                // to the override file.
                if (!FileLockMutex.WaitOne(TimeSpan.FromSeconds(mutexWaitTimeSeconds)))
                {
                    GLog.Error("Mutex for locking [{0}] was not obtained within the available time ([{1}] seconds). Overridden Application Settings not saved.", settingsFile, mutexWaitTimeSeconds);
                    return;
                }

                // The read, merge and write all happen under one hold of the mutex. Another
                // process therefore cannot write between the read and the write and have its
                // changes overwritten with stale data.
                try
                {
                    List<Setting> existingSettings = ReadSettingsFromDisk(settingsFile);

                    List<Setting> settingsToSave = new List<Setting>();
                    if (existingSettings != null)
                    {
                        settingsToSave.AddRange(existingSettings);
                    }

                    foreach (SettingsPropertyValue property in values)
                    {
                        // Every property passed in is removed from the file, not only those in
                        // valuesToSave. A value set back to match the base configuration therefore
                        // loses its override instead of keeping the old one. For example, if the
                        // file holds A=5 and A is saved as its base value 3, A is removed here and
                        // not re-added.
                        settingsToSave.RemoveAll((setting) => setting.SectionName == sectionName && setting.PropertyName == property.Name);
                    }

                    settingsToSave.AddRange(settings);

                    string folder = Path.GetDirectoryName(settingsFile);
                    // The common data folder may not exist yet on a fresh machine. If it cannot be
                    // created, the save is abandoned and the mutex is still released by the
                    // finally block.
                    if (!Directory.Exists(folder))
                    {
                        try
                        {
                            Directory.CreateDirectory(folder);
                        }
                        catch (Exception ex)
                        {
                            GLog.Warning(ex, "[{0}] occurred while attempting to create the directory for the settings file. Directory was supposed to be: [{1}]. Overridden Application Settings can not be saved.", ex.GetType().Name, folder);
                            return;
                        }
                    }

                    // With append false, the file is truncated before serializing. If
                    // serialization then throws, whatever was written stays on disk, and a later
                    // read that cannot deserialize it goes down the delete path in
                    // ReadSettingsFromDisk.
                    using (StreamWriter streamWriter = new StreamWriter(settingsFile, append: false))
                    {
                        try
                        {
                            Serializer.Serialize(streamWriter, settingsToSave);
                        }
                        catch (Exception ex)
                        {
                            GLog.Warning(ex, "[{0}] occurred while attempting to serialize Overridden Application Settings to [{1}]. Overridden Application Settings not saved.", ex.GetType().Name, settingsFile);
                        }
                    }
                }
                finally
                {
                    FileLockMutex.ReleaseMutex();
                }
            }
            catch (Exception ex)
            {
                GLog.Warning(ex, "[{0}] occurred while attempting to write application settings.", ex.GetType().Name);
            }
        }

        private List<Setting> ReadSettingsFromDisk(string path)
        {
            // A missing file is the normal state before anything has been overridden. Callers
            // treat null as "no overrides".
            if (!File.Exists(path))
            {
                GLog.Warning("File [{0}] for Overridden Application Settings not found.", path);
                return null;
            }

            if (!FileLockMutex.WaitOne(TimeSpan.FromSeconds(mutexWaitTimeSeconds)))
            {
                GLog.Error("Mutex for locking [{0}] was not obtained within the available time ([{1}] seconds). Overridden Application Settings not read.", path, mutexWaitTimeSeconds);
                return null;
            }

            try
            {
                List<Setting> settings = null;

                using (StreamReader streamReader = new StreamReader(path))
                {
                    try
                    {
                        settings = (List<Setting>)Serializer.Deserialize(streamReader);
                    }
                    catch (Exception ex)
                    {
                        // After a failed deserialize, settings stays null, so the caller sees the
                        // same result as for a missing file. The unreadable file is removed so
                        // later loads do not fail on it again.
                        GLog.Error(ex, "[{0}] occurred while attempting to deserialize Overridden Application Settings from [{1}]. Overridden Application Settings not read.", ex.GetType().Name, path);

                        try
                        {
                            GLog.Verbose("Attempting to delete [{0}].", path);
                            File.Delete(path);
                        }
                        catch (Exception ex2)
                        {
                            GLog.Error(ex2, "[{0}] occurred while attempting to delete [{1}].", ex2.GetType().Name, path);
                        }
                    }
                }

                return settings;
            }
            finally
            {
                FileLockMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Of the property values being passed in here, some may currently be default values, not overriden. This function returns a new collection of property values that differ from the application scoped settings.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        private SettingsPropertyValueCollection GetSettingsThatDifferFromBase(SettingsContext context, SettingsPropertyValueCollection values)
        {
            SettingsPropertyValueCollection result = new SettingsPropertyValueCollection();

            //Even if something got the default value you give it, doing something like Settings1. Setting1 type thing will load the base value from the file system.
            //We need to compare what values are being given here with the values saved in the user configuration file and ignore any with a matching value.
            Dictionary<SettingsProperty, SettingsPropertyValue> propertyDictionary = values.Cast<SettingsPropertyValue>().ToDictionary(v => v.Property, v => v);
            // The base provider is asked again for just these properties, so the values given to
            // SetPropertyValues can be compared with what the configuration files currently hold.
            SettingsPropertyCollection collection = new SettingsPropertyCollection();
            foreach (SettingsProperty key in propertyDictionary.Keys)
            {
                collection.Add(key);
            }

            SettingsPropertyValueCollection userValues = base.GetPropertyValues(context, collection);

            foreach (KeyValuePair<SettingsProperty, SettingsPropertyValue> property in propertyDictionary)
            {
                //If the property had a default value then ignore it. It has not been overriden
                if (property.Value.UsingDefaultValue == true)
                {
                    continue;
                }

                //We don't want to save it to Application Settings if our new value is the same as what it has now.
                SettingsPropertyValue userValue = userValues.Cast<SettingsPropertyValue>().FirstOrDefault(v => v.Property == property.Key);
                if (userValue != null && object.Equals(userValue.PropertyValue, property.Value.PropertyValue))
                {
                    continue;
                }

                //If it has not been overriden and it has a different value now, then save it
                result.Add(property.Value);
            }

            return result;
        }

        /// <summary>
        /// This is used to just get a filtered IList if needed, before it gets saved, and determine if each individual item should be considered an "override".
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static bool ShouldSaveSetting(string sectionName, SettingsPropertyValue value)
        {
            bool result = value.Property.Attributes[typeof(ApplicationScopedSettingAttribute)] is ApplicationScopedSettingAttribute &&
                          value.UsingDefaultValue == false &&
                          CheckSettingValueHasChangedFromCurrentAppConfigValue(sectionName, value);

            return result;
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        private static bool CheckSettingValueHasChangedFromCurrentAppConfigValue(string sectionName, SettingsPropertyValue value)
        {
            object appConfigValue = GetPropertyValueFromCurrentAppConfig(sectionName, value.Name);

            //Attempt to see if the current setting value is the same as what we have in the config file already.
            //If it is, then this is not an actual change from defaults and we should not "Override" a setting that is not actually being changed.
            //We will do a basic serialized comparison first and if they are not exactly the same try doing it with a deserialized value comparison.
            //The deserialized comparison is needed at a minimum due to how the tick times differ between when DateTime.Now is called and when it is picked apart by the XmlDocument,
            //  and we cannot depend on having access to the actual settings instance.
            bool settingValueHasChanged = !(value.SerializedValue == appConfigValue);

            if (settingValueHasChanged)
            {
                try
                {
                    SettingsPropertyValue currentConfigValue = new SettingsPropertyValue(new SettingsProperty(value.Property));
                    currentConfigValue.SerializedValue = appConfigValue;
                    currentConfigValue.Deserialized = false;

                    if (value.PropertyValue.Equals(currentConfigValue.PropertyValue))
                    {
                        settingValueHasChanged = false;
                    }
                }
                catch
                {
                }
            }

            return settingValueHasChanged;
        }

        private static object GetPropertyValueFromCurrentAppConfig(string sectionName, string propertyName)
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            if (assembly == null)
            {
                GLog.Info("Attempted to get entry assembly and failed. Apparently only occurs when application launched from Unmanaged Code. Should not happen in production.");
                return null;
            }

            System.Configuration.Configuration appConfiguration = ConfigurationManager.OpenExeConfiguration(assembly.Location);
            ClientSettingsSection settingsSection = appConfiguration.GetSection("applicationSettings/" + sectionName) as ClientSettingsSection;
            if (settingsSection == null)
            {
                return null;
            }

            foreach (SettingElement setting in settingsSection.Settings)
            {
                //Find the element with a matching property name
                if (setting.Name == propertyName)
                {
                    return setting.Value.ValueXml.InnerXml;
                }
            }

            return null;
        }

        /// <summary>
        /// Only this instance's handle is closed; the named mutex stays alive while other handles
        /// to it are open. The disposed flag makes repeated calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called. 
            if (!this.disposed)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources. 
                if (disposing)
                {
                    // Dispose managed resources.
                    if (fileLockMutex != null)
                    {
                        fileLockMutex.Dispose();
                        fileLockMutex = null;
                    }
                }

                // Note disposing has been done.
                disposed = true;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}

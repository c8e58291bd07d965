/*
 * Tests WritableApplicationScopedSettingsProvider and SettingsProviderConfigurationPersister by
 * writing through one instance and reading back through a new one. The second instance can only
 * see the values through the saved override file. xUnit creates a new class instance for each
 * test, so each test gets its own GUID-named path. Dispose clears the static override and deletes
 * the folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using LorneLix.Configuration;
using Xunit;

namespace LorneLix.Tests.Core.Configuration
{
    /// <summary>
    /// Both tests point the writable provider's static override file at a folder of their own.
    /// </summary>
    public class ApplicationScopedSettingsTests : IDisposable
    {
        /// <summary>
        /// Only the path is built here. The folder is created by whatever first saves to it, and
        /// Dispose deletes it only if the file is there.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "override.config");

        public ApplicationScopedSettingsTests() => WritableApplicationScopedSettingsProvider.ApplicationScopedSettingsFilePathOverride = _file;

        public void Dispose()
        {
            // The override is static, so it is reset here to keep it from leaking into other
            // tests.
            WritableApplicationScopedSettingsProvider.ApplicationScopedSettingsFilePathOverride = null;
            if (File.Exists(_file))
            {
                // Deletes the whole GUID folder, not just the file.
                Directory.Delete(Path.GetDirectoryName(_file), true);
            }
        }

        [Fact]
        public void WritableProviderSavesAnApplicationScopedOverrideThatANewProviderReads()
        {
            var port = new SettingsProperty("Port") { PropertyType = typeof(int), SerializeAs = SettingsSerializeAs.String, DefaultValue = "7" };
            port.Attributes.Add(typeof(ApplicationScopedSettingAttribute), new ApplicationScopedSettingAttribute());
            // GroupName picks the section that values are saved under and read from.
            var updater = new SettingsContext { { "GroupName", "Updater" } };

            using (var writer = new WritableApplicationScopedSettingsProvider())
            {
                writer.SetPropertyValues(updater, new SettingsPropertyValueCollection { new SettingsPropertyValue(port) { PropertyValue = 7 } });
                // A value equal to the default "7" is not written to the file.
                Assert.DoesNotContain("Port", File.ReadAllText(_file));
                writer.SetPropertyValues(updater, new SettingsPropertyValueCollection { new SettingsPropertyValue(port) { PropertyValue = 9002 } });
            }

            using (var reader = new WritableApplicationScopedSettingsProvider())
            {
                // A new provider reads 9002 back from the file.
                Assert.Equal(9002, reader.GetPropertyValues(updater, new SettingsPropertyCollection { port })["Port"].PropertyValue);
                // A different GroupName does not see the value saved under Updater.
                Assert.NotEqual(9002, reader.GetPropertyValues(new SettingsContext { { "GroupName", "Other" } }, new SettingsPropertyCollection { port })["Port"].PropertyValue);
            }
        }

        [Fact]
        public void SettingsProviderPersisterKeepsEachKeyWhereAndAsItsMappingSays()
        {
            var port = new ConfigurationKey<int>("Port");
            var feeds = new ConfigurationKey<List<string>>("Feeds");
            var rate = new ConfigurationKey<decimal>("Rate");
            SettingsProviderConfigurationPersister Create()
            {
                var persister = new SettingsProviderConfigurationPersister();
                // The default mapping covers keys with no mapping of their own, such as Port: they
                // are saved as application settings in the Defaults section through the writable
                // provider.
                persister.MapDefault().UseSettingsProviderType(typeof(WritableApplicationScopedSettingsProvider)).AsApplicationSetting().WithSectionName("Defaults");
                // Feeds is serialised as a data contract in the Updater section, and takes its
                // provider type from the default mapping.
                persister.Map("Feeds").SerialiseAsDataContract().WithSectionName("Updater");
                // Rate is converted with DecimalConverter.
                persister.Map("Rate").UseTypeConverter(typeof(DecimalConverter));
                return persister;
            }

            var first = Create();
            first.ChangeConfiguration(port, 9002);
            first.ChangeConfiguration(feeds, new List<string> { "a", "b" });
            first.ChangeConfiguration(rate, 2.5m);
            var second = Create();
            var culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as its decimal separator, yet reading under it must still give
            // 2.5m.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(2.5m, second.GetConfiguration(rate).Value);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Equal(9002, second.GetConfiguration(port).Value);
            Assert.Equal(new[] { "a", "b" }, second.GetConfiguration(feeds).Value);
            var saved = File.ReadAllText(_file);
            Assert.Contains("<SectionName>Defaults</SectionName>", saved);
            // Both section names appear in the one saved file.
            Assert.Contains("<SectionName>Updater</SectionName>", saved);
        }
    }
}

/*
 * Tests the two settings providers by writing values and reading them back as typed values.
 * XmlFileSettingsProvider must read a prepared XML file and, through a new instance, show that
 * what it writes is saved to disk. DictionarySettingsProvider must read back what it wrote while
 * the culture is set to de-DE.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using LorneLix.Configuration;
using Xunit;

namespace LorneLix.Tests.Core.Configuration
{
    public class SettingsProviderTests : IDisposable
    {
        /// <summary>
        /// Its Kind is Utc, so the round trip must keep the Kind as well as the time.
        /// </summary>
        private static readonly DateTime Started = new DateTime(2020, 5, 17, 8, 30, 15, DateTimeKind.Utc);
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public SettingsProviderTests() => Directory.CreateDirectory(_folder);

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void XmlFileProviderReadsTypedValuesAndSavesWhatItWrites()
        {
            var file = Path.Combine(_folder, "settings.xml");
            // The elements are in the urn:s namespace, and "settings" is the element the provider
            // is given to read.
            File.WriteAllText(file, "<root xmlns=\"urn:s\"><settings><Retries>3</Retries></settings></root>");
            var provider = new XmlFileSettingsProvider(file, "settings");

            Assert.Equal(3, provider.ReadValue<int>("Retries"));
            // A missing key returns the default given, 7; with no default, it throws
            // KeyNotFoundException.
            Assert.Equal(7, provider.ReadValue("Missing", 7));
            Assert.Throws<KeyNotFoundException>(() => provider.ReadValue<int>("Missing"));
            provider.WriteValue("Retries", 4);
            provider.WriteValue("Started", Started);

            // A new instance reads the file, so the writes must have been saved to it.
            var reread = new XmlFileSettingsProvider(file, "settings");
            Assert.Equal(4, reread.ReadValue<int>("Retries"));
            Assert.Equal(DateTimeKind.Utc, reread.ReadValue<DateTime>("Started").Kind);
            Assert.Equal(Started, reread.ReadValue<DateTime>("Started"));
            // The date is stored in round-trip ISO 8601 form, with seven fractional digits and a
            // trailing Z for UTC.
            Assert.Contains("<Started>2020-05-17T08:30:15.0000000Z</Started>", File.ReadAllText(file));
        }

        [Fact]
        public void DictionaryProviderReadsBackTypedValuesItWrote()
        {
            var provider = new DictionarySettingsProvider();
            var culture = CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma, so this checks that values read back correctly
            // under that culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                provider.WriteValue("Rate", 1.25m);
                provider.WriteValue("Started", Started);
                // Writing Rate again replaces 1.25m with 2.5m.
                provider.WriteValue("Rate", 2.5m);
                provider.WriteValue("Ratio", 1.5);

                Assert.Equal(2.5m, provider.ReadValue<decimal>("Rate"));
                Assert.Equal(1.5, provider.ReadValue<double>("Ratio"));
                Assert.Equal(Started, provider.ReadValue<DateTime>("Started"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}

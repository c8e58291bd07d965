/*
 * Checks that ConfigurationManager takes its service URL from the running domain's .config file,
 * and that it fetches configuration DataSets from that service and compares them with it. The test
 * first writes a DataSet to StandInServices.ConfigFolder. It then saves a copy of this run's
 * .config with ConfigurationServiceUrl rewritten to StandInServices.ConfigurationUrl, and opens a
 * new AppDomain that uses the copy. Every ConfigurationManager call goes through Client, which is
 * created inside that domain, so the calls read the rewritten file. Each call gets a new Licence
 * holding fixed values.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.Services.Protocols;
using System.Xml.Linq;
using LorneLix.Configuration;
using LorneLix.Licence;
using Xunit;

namespace LorneLix.Tests.Configuration
{
    public class ConfigurationManagerTests
    {
        [Fact]
        public void TheServiceNamedInAppSettingsAnswersGetConfigAndIsConfigCurrent()
        {
            StandInServices.EnsureStarted();
            var sent = new DataSet("Config");
            var table = sent.Tables.Add("Setting");
            table.Columns.Add("Name");
            table.Columns.Add("Value");
            table.Rows.Add("Interval", "15");
            table.Rows.Add("Region", "North");
            // Written with WriteSchema, so the file keeps the Setting table's columns together
            // with its rows.
            sent.WriteXml(Path.Combine(StandInServices.ConfigFolder, "TestConfig.xml"), XmlWriteMode.WriteSchema);

            // This run's .config with ConfigurationServiceUrl at the stand-in, for a new AppDomain to read.
            var config = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            config.Descendants("add").Single(a => (string)a.Attribute("key") == "ConfigurationServiceUrl").SetAttributeValue("value", StandInServices.ConfigurationUrl);
            var configFile = Path.Combine(StandInServices.ConfigFolder, "test.config");
            config.Save(configFile);
            // An AppDomain reads only its own ConfigurationFile, so the rewritten URL applies only
            // to code that runs in this new domain.
            var domain = AppDomain.CreateDomain("ConfigurationTest", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configFile });
            try
            {
                // Client derives from MarshalByRefObject, so this returns a proxy and every call
                // below runs inside the new domain.
                var client = (Client)domain.CreateInstanceAndUnwrap(typeof(Client).Assembly.FullName, typeof(Client).FullName);
                Assert.Equal(StandInServices.ConfigurationUrl, client.Url);

                var received = client.GetConfig("TestConfig");
                // GetXml leaves out the schema, so this compares only the rows and their values.
                Assert.Equal(sent.GetXml(), received.GetXml());
                Assert.True(client.IsConfigCurrent("TestConfig", received));
                // Changing one value in the received copy is enough to make IsConfigCurrent return
                // false.
                received.Tables[0].Rows[0]["Value"] = "30";
                Assert.False(client.IsConfigCurrent("TestConfig", received));

                // An id with no file behind it comes back from the web service as a SoapException.
                Assert.ThrowsAny<SoapException>(() => client.GetConfig("Missing"));
            }
            finally
            {
                // Unload is in finally, so the domain is removed even when an assertion fails.
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Runs inside the new AppDomain and passes plain values and DataSets back to the caller.
        /// </summary>
        public class Client : MarshalByRefObject
        {
            public string Url => ConfigurationManager.ConfigurationServiceUrl;

            public DataSet GetConfig(string configId) => ConfigurationManager.GetConfig(configId, false, null, new Licence());

            public bool IsConfigCurrent(string configId, DataSet dataSet) => ConfigurationManager.IsConfigCurrent(configId, dataSet, new Licence());
        }

        /// <summary>
        /// Gives fixed values and an expiry of DateTime.MaxValue, so the licence is never out of
        /// date during the test.
        /// </summary>
        private class Licence : ILicence
        {
            public DateTime ExpiryDate => DateTime.MaxValue;
            public long LicenceId => 1;
            public string LicenceName => "Licence";
            public string Product => "Product";
            public string ProductGroup => "Group";
            public string RegisteredTo => "someone";
            public string ProgramName => "LicenceTest";
            public string ProgramVersion => "1.0";
        }
    }
}

/*
 * Tests InMemoryPersister. A key's default must be used when nothing is stored. A change callback
 * must get the current value when it registers and each later change until it is disposed. A value
 * raised by one IConfigurable must be stored and passed to the others until the persister itself
 * is disposed.
 */
using System;
using System.Collections.Generic;
using LorneLix.Configuration;
using Xunit;

namespace LorneLix.Tests.Core.Configuration
{
    public class ConfigurationPersisterTests
    {
        /// <summary>
        /// Records every value applied to it, and raises ConfigurationChanged when Change is
        /// called.
        /// </summary>
        private sealed class Configurable : IConfigurable<int>
        {
            public readonly List<int> Applied = new List<int>();

            public event EventHandler<ConfigurationChangedEventArgs<int>> ConfigurationChanged;

            public void ApplySettings(ConfigurationKey key, int settings) => Applied.Add(settings);

            public void Change(ConfigurationKey<int> key, int value) => ConfigurationChanged?.Invoke(this, new ConfigurationChangedEventArgs<int>(key, value));
        }

        [Fact]
        public void PersisterStoresValuesFallsBackToTheKeysDefaultAndCallsBackOnChange()
        {
            var persister = new InMemoryPersister();
            var retries = new ConfigurationKey<int>("Retries", 3);
            var seen = new List<int>();

            // Nothing is stored, so the key's default of 3 is returned; a key with no default has
            // no value.
            Assert.Equal(3, persister.GetConfiguration(retries).Value);
            Assert.False(persister.GetConfiguration(new ConfigurationKey<int>("Other")).HasValue);
            using (persister.RegisterForConfigurationChange(retries, (key, value) => seen.Add(value)))
            {
                persister.ChangeConfiguration(retries, 5);
                // The same name with a different type, string instead of int, throws
                // InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => persister.ChangeConfiguration(new ConfigurationKey<string>("Retries"), "x"));
            }
            IDisposable once = null;
            // The callback disposes its own registration. It runs once at registration, while once
            // is still null (hence ?.), and again on the change to 6.
            once = persister.RegisterForConfigurationChange(retries, (key, value) => once?.Dispose());
            persister.ChangeConfiguration(retries, 6);
            persister.MapKeyToConfiguration("Name", "feed");

            // 3 comes from registering and 5 from the change; 6 came after the registration was
            // disposed.
            Assert.Equal(new[] { 3, 5 }, seen);
            Assert.Equal(6, persister.GetConfiguration(retries).Value);
            Assert.Equal("feed", persister.GetConfiguration(new ConfigurationKey<string>("Name")).Value);
        }

        [Fact]
        public void ChangeRaisedByAConfigurableIsStoredAndPassedToTheOthersUntilThePersisterIsDisposed()
        {
            var persister = new InMemoryPersister();
            var retries = new ConfigurationKey<int>("Retries", 3);
            var raiser = new Configurable();
            var listener = new Configurable();
            // Each registration applies the current value, 3, to that configurable.
            persister.RegisterForPersistence(retries, raiser);
            persister.RegisterForPersistence(retries, listener);

            // The value is stored and applied to the listener, but not passed back to the raiser.
            raiser.Change(retries, 8);
            Assert.Equal(8, persister.GetConfiguration(retries).Value);
            persister.Dispose();
            // The persister is disposed, so 9 reaches no one.
            raiser.Change(retries, 9);

            Assert.Equal(new[] { 3 }, raiser.Applied);
            Assert.Equal(new[] { 3, 8 }, listener.Applied);
        }
    }
}

namespace LorneLix.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    
    using lornelix.Diagnostics;

    using LorneLix.Disposables;

    /// <summary>
    /// The Configuration Persister that can be used as a base class for other
    /// implementations.
    /// </summary>
    public abstract class ConfigurationPersisterBase : IConfigurationPersister
    {
        /// <summary>
        /// List to hold for all registrations
        /// </summary>
        private readonly List<RegistrationHolder> _registrations = new List<RegistrationHolder>();

        /// <summary>
        /// Whether this object has been disposed
        /// </summary>
        private volatile bool _disposed;

        /// <summary>
        /// Abstract method to be implemented by the derived class.
        /// This method should try to get the configuration value for a ConfigurationKey and
        /// return if a value was found.
        /// </summary>
        /// <typeparam name="T">Type to be used</typeparam>
        /// <param name="key">Key to be used</param>
        /// <param name="configuration">Configuraiton value or default configuration</param>
        /// <returns> returns bool </returns>
        protected abstract bool TryGetConfiguration<T>(ConfigurationKey<T> key, out T configuration);

        /// <summary>
        /// Abstract method to be implemented by the derived class
        /// This method should persist the configuration in to the persistence.
        /// </summary>
        /// <typeparam name="T">type to be used</typeparam>
        /// <param name="key">key to be used</param>
        /// <param name="configuration">configuration to be used</param>
        protected abstract void PersistConfiguration<T>(ConfigurationKey<T> key, T configuration);

        /// <summary>
        /// Register an object of a specific key for persistence.  The object will have
        /// its <see cref="IConfigurable{T}"/>.ApplySettings set with the current underlying 
        /// configuration value on registration, or the key's default value if the key is
        /// not found.
        /// </summary>
        /// <typeparam name="T">Type of configurable object</typeparam>
        /// <param name="key">Key to register for</param>
        /// <param name="configurableObject">configurable object</param>
        /// <returns>A disposable subscription.  Disposing this subscription will take away the
        /// registration of the configurable object</returns>
        /// <exception cref="ArgumentNullException">An argument was null</exception>
        /// <exception cref="ObjectDisposedException">This persister object was disposed</exception>
        /// <exception cref="InvalidOperationException">A previous registration for the key exists
        /// but with an incompatible type.</exception>
        public IDisposable RegisterForPersistence<T>(ConfigurationKey<T> key, IConfigurable<T> configurableObject)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (configurableObject == null)
            {
                throw new ArgumentNullException("configurableObject");
            }

            AssertNotDisposed();

            AssertValidTypeForKey(key, typeof(T));

            GLog.Info("Registering '{0}' for persistence with key '{1}'", configurableObject.GetType().Name, key.Key);

            // The registration is added before the current value is applied, so a change made in
            // between reaches the object instead of being missed. The object may then receive a
            // value twice.
            RegistrationHolder registration = RegisterInternal(key, configurableObject);

            // If there is no stored value and the key has no default, ApplySettings is not called
            // at all.
            ApplyCurrentConfigurationToRegistration(key, configurableObject.ApplySettings);

            return registration.DisposeAction;
        }

        /// <summary>
        /// Register for notification of when configuration for a particular key changes.  
        /// The configurationChangedCallback will be invoked with the current underlying 
        /// configuration value on registration, or the key's default value if the key is
        /// not found.
        /// </summary>
        /// <typeparam name="T">Type of callback</typeparam>
        /// <param name="key">Key to register for</param>
        /// <param name="configurationChangedCallback">callback</param>
        /// <returns>A disposable subscription.  Disposing this subscription will take away the
        /// registration of the configurable object</returns>
        /// <exception cref="ArgumentNullException">An argument was null</exception>
        /// <exception cref="ObjectDisposedException">This persister object was disposed</exception>
        /// <exception cref="InvalidOperationException">A previous registration for the key exists
        /// but with an incompatible type.</exception>
        public IDisposable RegisterForConfigurationChange<T>(ConfigurationKey<T> key, Action<ConfigurationKey<T>, T> configurationChangedCallback)
        {
 		    if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (configurationChangedCallback == null)
            {
                throw new ArgumentNullException("configurationChangedCallback");
            }

            AssertNotDisposed();

            AssertValidTypeForKey(key, typeof(T));

            GLog.Info("Registering persistence change callback for persistence with key '{0}'", key.Key);

            RegistrationHolder registration = RegisterInternal(key, configurationChangedCallback);

            // As with configurables, the callback is invoked at most once here and not at all when
            // there is neither a stored value nor a default.
            ApplyCurrentConfigurationToRegistration(key, configurationChangedCallback);

            return registration.DisposeAction;
        }

        /// <summary>
        /// Change the existing configuration for a particular key.  Sets the underlying
        /// configuration value, and if a registration exists for the key, it's corresponding
        /// <see cref="IConfigurable{T}.ApplySettings"/> or ConfigurationChanged callback
        /// is also invoked.
        /// </summary>
        /// <typeparam name="T">Configuration type</typeparam>
        /// <param name="key">key for configuration</param>
        /// <param name="configuration">configuration value</param>
        /// <exception cref="InvalidOperationException">A previous registration for the key exists
        /// but with an incompatible type.</exception>
        public void ChangeConfiguration<T>(ConfigurationKey<T> key, T configuration)
        {
            ChangeConfiguration(key, configuration, null);
        }

        /// <summary>
        /// Change the existing configuration for a particular key.  Sets the underlying
        /// configuration value, and if a registration exists for the key, it's corresponding
        /// <see cref="IConfigurable{T}.ApplySettings"/> or ConfigurationChanged callback
        /// is also invoked.
        /// </summary>
        /// <typeparam name="T">Configuration type</typeparam>
        /// <param name="key">key for configuration</param>
        /// <param name="configuration">configuration value</param>
        /// <param name="exclude">An instance to exclude from being changed if being registered</param>
        /// <exception cref="InvalidOperationException">A previous registration for the key exists
        /// but with an incompatible type.</exception>
        private void ChangeConfiguration<T>(ConfigurationKey<T> key, T configuration, object exclude)
        {
            // ChangeConfiguration does not check `key` for null, unlike the register and get
            // methods.
            AssertValidTypeForKey(key, typeof(T));

            GLog.Info("Changing configuration value for key '{0}'", key.Key);

            // The value is persisted before any registration is notified, and outside the lock. If
            // persisting throws, nobody is notified.
            PersistConfiguration(key, configuration);

            // Every ApplySettings and callback below runs while _registrations is locked.
            lock (_registrations)
            {
                foreach (RegistrationHolder registration in _registrations.Where(t => t.ConfigurationKey.Equals(key)).ToArray())
                {
                    // A holder of a different T under the same key is skipped without error.
                    var registrationOfType = registration as RegistrationHolder<T>;

                    if (registrationOfType != null)
                    {
                        IConfigurable<T> configurable = registrationOfType.Configurable;

                        // `exclude` is the sender of a ConfigurationChanged event, so the object
                        // that raised the change is not handed its own value back. The null check
                        // skips callback registrations, which have no configurable.
                        if (configurable != null && configurable != exclude)
                        {
                            GLog.Verbose("Applying changed configuration to registered object for key '{0}'", key.Key);

                            configurable.ApplySettings(key, configuration);
                        }

                        Action<ConfigurationKey<T>, object> configurationChangedAction = registrationOfType.ConfigurationChangedAction;

                        if (configurationChangedAction != null)
                        {
                            GLog.Verbose("Applying changed configuration for registered callback for key '{0}'", key.Key);

                            configurationChangedAction(key, configuration);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get a configuration based on its key.
        /// </summary>
        /// <typeparam name="T">type of configuration</typeparam>
        /// <param name="key">key to get configuration for</param>
        /// <returns>the configuration or possibly empty configuration</returns>
        /// <exception cref="ArgumentNullException">An argument was null</exception>
        public Maybe<T> GetConfiguration<T>(ConfigurationKey<T> key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            GLog.Info("Getting configuration value for key '{0}'", key.Key);

            T value;

            if (TryGetConfiguration(key, out value))
            {
                GLog.Verbose("Configuration value found for key '{0}'", key.Key);

                return Maybe.Create(value);
            }

            GLog.Verbose("Configuration value not found for key '{0}'.  Returning key's default value.", key.Key);

            // This can be an empty Maybe when the key has no default. Callers must check HasValue.
            return key.Default;
        }

        /// <summary>
        /// Apply the current configuration to a new registration.  This method will
        /// try to find an existing configuration value and invoke the callback
        /// with that value.  If an existing value is not found, the callback will
        /// be invoked with the key's default value.
        /// </summary>
        /// <typeparam name="T">configuration type</typeparam>
        /// <param name="key">key to use</param>
        /// <param name="configurationChangedCallback">callback to be invoked.</param>
        private void ApplyCurrentConfigurationToRegistration<T>(ConfigurationKey<T> key, Action<ConfigurationKey<T>, T> configurationChangedCallback)
        {
            GLog.Verbose("Looking for existing configuration value for key '{0}'", key.Key);

            T configuration;

            if (TryGetConfiguration(key, out configuration))
            {
                GLog.Verbose("Existing configuration value for key '{0}' was found and will be used for registration.", key.Key);
                configurationChangedCallback(key, configuration);
                return;
            }

            // The default is used only when the store has no value; a stored value always wins,
            // even one equal to default(T).
            if (key.Default.HasValue)
            {
                GLog.Verbose("Existing configuration value for key '{0}' was not found so default key value will be used for registration.", key.Key);

                configurationChangedCallback(key, key.Default.Value);
                return;
            }

            GLog.Verbose("No existing configuration value for key '{0}' was found and no default value for key was set.  Value will not be set.", key.Key);
        }

        /// <summary>
        /// Register for key notification based on an configurable object
        /// </summary>
        /// <typeparam name="T">type of object</typeparam>
        /// <param name="key">key to be used</param>
        /// <param name="configurableObject">configurable object of type T</param>
        /// <returns>see <see cref="RegistrationHolder"/></returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private RegistrationHolder RegisterInternal<T>(ConfigurationKey<T> key, IConfigurable<T> configurableObject)
        {
            RegistrationHolder<T> registration = null;

            lock (_registrations)
            {
                // Checked again under the lock because Dispose clears the list under the same
                // lock. Without this check, a registration could be added after the list was
                // cleared and never be released.
                AssertNotDisposed();

                // Keep this exact delegate instance: the dispose action removes it from the event
                // later, and a newly made delegate would not match the subscribed one.
                var weakDelegate = WeakDelegate.MakeWeak<ConfigurationChangedEventArgs<T>>(configurableObject_ConfigurationChanged);

                configurableObject.ConfigurationChanged += weakDelegate;

                // The lambda reads `registration` when the subscription is disposed, not when it
                // is created. It is assigned below inside the same lock, before the subscription
                // is returned, so any Dispose call sees the finished holder.
                var disposeAction = Disposable.CreateWithFinaliser(() => UnregisterIConfigurable(weakDelegate, registration));

                registration = new RegistrationHolder<T>(key, configurableObject, disposeAction);

                _registrations.Add(registration);

                return registration;
            }
        }

        /// <summary>
        /// Register for key notification based on an configurable object
        /// </summary>
        /// <typeparam name="T">type of object</typeparam>
        /// <param name="key">key to be used</param>
        /// <param name="configurationChangedCallback">configuration callback to be invoked</param>
        /// <returns>see <see cref="RegistrationHolder"/></returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private RegistrationHolder RegisterInternal<T>(ConfigurationKey<T> key, Action<ConfigurationKey<T>, T> configurationChangedCallback)
        {
            RegistrationHolder registration = null;

            lock (_registrations)
            {
                AssertNotDisposed();

                // Same deferred capture as for configurables: `registration` is assigned before
                // the subscription can be handed out.
                var disposeAction = Disposable.CreateWithFinaliser(() => UnregisterCallback(registration));

                // The callback is stored as an object-typed action. The cast is always to T,
                // because ChangeConfiguration only invokes holders that are exactly
                // RegistrationHolder<T>.
                registration = new RegistrationHolder<T>(key, (k, obj) => configurationChangedCallback(k, (T)obj), disposeAction);

                _registrations.Add(registration);

                return registration;
            }
        }

        /// <summary>
        /// Unregister an IConfigurable registration
        /// </summary>
        /// <typeparam name="T">type of configurable</typeparam>
        /// <param name="handler">handler to be unregistered</param>
        /// <param name="registration">registration of <see cref="RegistrationHolder{T}"/></param>
        private void UnregisterIConfigurable<T>(EventHandler<ConfigurationChangedEventArgs<T>> handler, RegistrationHolder<T> registration)
        {
            GLog.Verbose("Unregistering IConfigurable registration for key '{0}'", registration.ConfigurationKey.Key);

            lock (_registrations)
            {
                IConfigurable<T> configurable = registration.Configurable;

                // A callback registration has no configurable. In that case, and whenever
                // Configurable returns null, only the list entry is removed.
                if (configurable != null)
                {
                    configurable.ConfigurationChanged -= handler;
                }

                _registrations.Remove(registration);
            }
        }

        /// <summary>
        /// Unregister a callback registraiton
        /// </summary>
        /// <param name="registration">registration holder callback</param>
        private void UnregisterCallback(RegistrationHolder registration)
        {
            GLog.Verbose("Unregistering callback registration for key '{0}'", registration.ConfigurationKey.Key);

            lock (_registrations)
            {
                _registrations.Remove(registration);
            }
        }

        /// <summary>
        /// Handles configuration changed event arguments
        /// </summary>
        /// <typeparam name="T">type of event</typeparam>
        /// <param name="sender">sender</param>
        /// <param name="e">args of type <see cref="ConfigurationChangedEventArgs{T}"/></param>
        private void configurableObject_ConfigurationChanged<T>(object sender, ConfigurationChangedEventArgs<T> e)
        {
            GLog.Verbose("Received IConfigurable.ConfigurationChanged event for key '{0}'", e.Key.Key);

            // `sender` is passed as the exclusion so the raising object is not told about its own
            // change.
            ChangeConfiguration(e.Key, e.Configuration, sender);
        }

        /// <summary>
        /// Asserts that this object has not been disposed
        /// </summary>
        /// <exception cref="ObjectDisposedException">this objects has been disposed</exception>
        protected void AssertNotDisposed()
        {
            // Read without the lock, which is why the field is volatile. Registration repeats this
            // check under the lock.
            if (_disposed)
            {
                throw new ObjectDisposedException(string.Format(CultureInfo.InvariantCulture, "Cannot access {0} after it has been disposed.", GetType().Name));
            }
        }

        /// <summary>
        /// Private dispose method
        /// </summary>
        /// <param name="disposing">whether managed resources should be disposed</param>
        private void Dispose(bool disposing)
        {
            lock (_registrations)
            {
                // Double-dispose idiom.
                if (_disposed)
                {
                    return;
                }

                if (disposing)
                {
                    DisposeManagedResources();
                }

                DisposeUnmanagedResources();

                // The flag is set only after cleanup completes. If cleanup throws, the object is
                // not marked disposed and Dispose can run again.
                _disposed = true;
            }
        }

        /// <summary>
        /// Dispose managed resources
        /// </summary>
        protected virtual void DisposeManagedResources()
        {
            lock (_registrations)
            {
                // Copied with ToArray because each DisposeAction removes its own holder from
                // _registrations while this loop runs. The nested lock taken there is re-entrant
                // on this thread.
                foreach (RegistrationHolder registration in _registrations.ToArray())
                {
                    registration.DisposeAction.Dispose();
                }
            }
        }

        /// <summary>
        /// Dispose unmanaged resources
        /// </summary>
        protected virtual void DisposeUnmanagedResources()
        {
        }

        /// <summary>
        /// Dispose method
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Assert if the types are compaitable
        /// </summary>
        /// <param name="key">key to check</param>
        /// <param name="type">type to check</param>
        private void AssertValidTypeForKey(ConfigurationKey key, Type type)
        {
            RegistrationHolder registrationOfKey;

            lock (_registrations)
            {
                // Only the first registration found for the key is checked. A T that is assignable
                // to the registered type passes, so a more derived type may be used after a base
                // type has been registered.
                registrationOfKey = _registrations.FirstOrDefault(t => t.ConfigurationKey.Equals(key));
            }

            if (registrationOfKey != null && !registrationOfKey.Type.IsAssignableFrom(type))
            {
                // Thrown without a message; the key is not included.
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Holder for registrations
        /// </summary>
        private class RegistrationHolder
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="RegistrationHolder"/> class.
            /// </summary>
            /// <param name="configurationKey"> configuration key </param>
            /// <param name="type"> type of registration </param>
            /// <param name="disposeAction"> object to dispose </param>
            public RegistrationHolder(ConfigurationKey configurationKey, Type type, IDisposable disposeAction)
            {
                ConfigurationKey = configurationKey;
                Type = type;
                DisposeAction = disposeAction;
            }

            /// <summary>
            /// Gets configuration key
            /// </summary>
            public ConfigurationKey ConfigurationKey
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets type of registration
            /// </summary>
            public Type Type
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets action object
            /// </summary>
            public IDisposable DisposeAction
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Holder class of a particular type
        /// </summary>
        /// <typeparam name="T"> configuration type </typeparam>
        private class RegistrationHolder<T> : RegistrationHolder
        {
            /// <summary>
            /// Weak reference of <see cref="IConfigurable{T}"/>
            /// </summary>
            private LorneLix.WeakReference<IConfigurable<T>> _configurable;

            /// <summary>
            /// Initializes a new instance of the <see cref="RegistrationHolder{T}"/> class.
            /// </summary>
            /// <param name="configurationKey">configuration key</param>
            /// <param name="configurationChangedAction">action to be performed</param>
            /// <param name="disposeAction">action object</param>
            public RegistrationHolder(ConfigurationKey configurationKey, Action<ConfigurationKey<T>, object> configurationChangedAction, IDisposable disposeAction)
                : base(configurationKey, typeof(T), disposeAction)
            {
                ConfigurationChangedAction = configurationChangedAction;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="RegistrationHolder{T}"/> class.
            /// </summary>
            /// <param name="configurationKey">configuration key</param>
            /// <param name="configurable">configurable object</param>
            /// <param name="disposeAction">action object</param>
            public RegistrationHolder(ConfigurationKey configurationKey, IConfigurable<T> configurable, IDisposable disposeAction)
                : base(configurationKey, typeof(T), disposeAction)
            {
                Configurable = configurable;
            }

            /// <summary>
            /// Gets configuration change action
            /// </summary>
            public Action<ConfigurationKey<T>, object> ConfigurationChangedAction
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets configurable from the weak reference
            /// </summary>
            public IConfigurable<T> Configurable
            {
                get
                {
                    // Only the configurable constructor sets _configurable, so this is always null
                    // for callback registrations.
                    return _configurable != null ? _configurable.Target : null;
                }

                private set
                {
                    _configurable = new LorneLix.WeakReference<IConfigurable<T>>(value);
                }
            }
        }
    }
}

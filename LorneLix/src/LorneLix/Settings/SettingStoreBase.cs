using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Threading;
using lornelix.Disposables;
using lornelix.Diagnostics;
using lornelix.Linq;
using lornelix.Logging;
using lornelix.Security;
using lornelix.Settings.Configuration;
using lornelix.Settings.Exceptions;

namespace lornelix.Settings
{
   /// <summary>
   /// Provides an in-memory base implementation of <see cref="ISettingStore"/>.
   ///  Concrete implementations of <see cref="SettingStoreBase"/> inherit from this to get the base
   ///  registration/notification/thread-safety functionality but must also implement an underlying
   ///  storage mechanism (ie. database, file, service).  Must be thread-safe.
   /// </summary>
   public abstract class SettingStoreBase : ISettingStore, IDisposable
   {
      private readonly Func<string> _getUserId;
      private readonly string _machine;
      private readonly ISystemClock _systemClock;
      /// <summary>
      /// Change count of a setting built from a key's default, and the count recorded when no
      /// setting is available. The holders read 0 as "no stored setting seen".
      /// </summary>
      protected const int DefaultSettingChangeCount = 0;
      /// <summary>
      /// Count given to a freshly added setting. Because it differs from the default count of 0,
      /// key listeners see the add as Added.
      /// </summary>
      protected const int NewSettingChangeCount = 1;
      private readonly ISettingStoreConfiguration _configuration;

      /// <summary>
      /// Non-generic base so the store can keep holders for every setting type in one dictionary
      /// and notify them without knowing T.
      /// </summary>
      private abstract class SettingCategoryRegistrationHolder
      {
         public SettingCategoryRegistrationHolder(ISettingCategory category)
         {
            SettingCategory = category;
         }

         /// <summary>
         /// Code Contracts checks this invariant method after public members when runtime checking
         /// is on. Nothing calls it directly, hence the suppressions.
         /// </summary>
         [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
         [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]        
         [ContractInvariantMethod]
         // ReSharper disable once UnusedMember.Local
         private void ContractInvariantMethod()
         {            
            Contract.Invariant(SettingCategory != null);
         }

         public ISettingCategory SettingCategory { get; private set; }

         public abstract void NotifySettingChange();

         public abstract List<ISettingStatistic> Statistics { get; }        
      }

      /// <summary>
      /// Per-category registration: the listeners for one category plus a key-to-change-count
      /// record, used to turn each fresh load into Added, Updated and Deleted changes.
      /// </summary>
      private class SettingCategoryRegistrationHolder<T> : SettingCategoryRegistrationHolder
      {
         [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
         [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]        
         [ContractInvariantMethod]
         // ReSharper disable once UnusedMember.Local
         private void ContractInvariantMethod()
         {
            Contract.Invariant(_store != null);
            Contract.Invariant(_settingStatisticsLock != null);
            Contract.Invariant(_settingChangedActions != null);
            Contract.Invariant(_statistics != null);
         }

         private readonly SettingStoreBase _store;
         /// <summary>
         /// Guards comparing and replacing _statistics. Adding and removing actions uses the
         /// store's _syncLock instead.
         /// </summary>
         private object _settingStatisticsLock = new object();
         private readonly List<Tuple<SynchronizationContext, Action<IEnumerable<SettingChange<T>>>>> _settingChangedActions = new List<Tuple<SynchronizationContext, Action<IEnumerable<SettingChange<T>>>>>();
         private List<ISettingStatistic> _statistics = new List<ISettingStatistic>();

         public SettingCategoryRegistrationHolder(ISettingCategory category, SettingStoreBase store)
            : base(category)
         {
            _store = store;
            // Starting from an empty list means the first notification after construction reports
            // every current setting as Added.
            UpdateStatistics(Enumerable.Empty<ISetting<T>>());
         }

         private ISettingCategory<T> TypedSettingCategory
         {
            get
            {
               Contract.Assert(SettingCategory is ISettingCategory<T>);
               return SettingCategory as ISettingCategory<T>;
            }
         }

         public override void NotifySettingChange()
         {
            // Reloads through GetSettingsForCategory, so only settings the current user can read
            // are compared. A setting that becomes unreadable therefore shows up as Deleted.
            var category = (ISettingCategory<T>)SettingCategory;
            var settings = _store.GetSettingsForCategory<T>(category);
            NotifySettingChange(settings);
         }

         [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
         public void NotifySettingChange(IEnumerable<ISetting<T>> settings)
         {
            var settingChanges = new List<SettingChange<T>>();

            lock (_settingStatisticsLock)
            {
               // No value means we have to raise change events against the values we already know about.
               if (!settings.Any())
               {
                  // Find all setting values we know about already which have now been removed
                  // and raise their deleted events.
                  settingChanges = Statistics
                     .Select(stat =>
                        new SettingChange<T>((ISettingKey<T>)stat.Key, SettingChangeType.Deleted, null))                        
                     .ToList();
               }
               else
               {
                  // Worked example: recorded statistics {A:2, B:1} and incoming settings {A:3,
                  // C:1} give A Updated and C Added. B is still in the dictionary after the loop,
                  // so it is reported Deleted.
                  var statisticLookup = Statistics.ToLookup(stat => stat.Key);

                  // First detect any invalid state where multiple settings exist with the same key.
                  foreach (var duplicateKey in statisticLookup.Where(s => s.Count() > 1))
                  {
                     GLog.Warning("Multiple settings with the same key '{0}' detected, only first one will be considered.", duplicateKey.Key);
                  }

                  // Duplicate recorded keys collapse to their first entry, so later duplicates
                  // never produce an Updated or Deleted change of their own.
                  var statisticDictionary = statisticLookup.ToDictionary(l => l.Key, l => l.First());

                  foreach (var setting in settings)
                  {
                     ISettingStatistic settingCount;
                     if (statisticDictionary.TryGetValue(setting.Key, out settingCount))
                     {
                        // A setting counts as Updated when its change count differs from the
                        // recorded one in either direction, while the per-key holder needs a rise.
                        // The cast requires each matched setting to be a Setting<T>; any other
                        // ISetting<T> throws InvalidCastException here.
                        if (((Setting<T>)setting).ChangeCount != settingCount.ChangeCount)
                           settingChanges.Add(new SettingChange<T>(setting.Key, SettingChangeType.Updated, setting));

                        // Removing the matched key is what leaves only vanished settings in the
                        // dictionary for the Deleted pass below. A second incoming setting with
                        // the same key finds no entry and is reported Added.
                        statisticDictionary.Remove(setting.Key);
                     }
                     else
                     {
                        settingChanges.Add(new SettingChange<T>(setting.Key, SettingChangeType.Added, setting));
                     }
                  }

                  settingChanges.AddRange(statisticDictionary.Select(stat => new SettingChange<T>((ISettingKey<T>)stat.Key, SettingChangeType.Deleted, null)));
               }

               // Update statistics for all settings.  Actions should only be raised after cache is updated.
               UpdateStatistics(settings);
            }

            // Callbacks are posted outside the statistics lock, after the record is updated, and
            // only when at least one change was found.
            if (settingChanges.Any())
            {
                // Iterating a copy keeps the loop valid if a registration is added or removed
                // meanwhile. Those changes happen under the store's _syncLock, which this method
                // does not take.
                foreach(var action in _settingChangedActions.ToList())
                {
                   // With compilers before C# 5 a foreach variable is shared by all iterations.
                   // The posted lambda captures this per-iteration copy so that each delegate
                   // calls its own action.
                   var localAction = action;
                    try
                    {
                        // Post usually queues the work, so this catch covers failures in Post
                        // itself. An exception thrown later by the callback falls outside this
                        // try.
                        action.Item1.Post(_ => localAction.Item2(settingChanges), null);
                    }
                    catch (Exception ex)
                    {
                      _log.Warning(ex, "An error occurred while calling registered category change callback.");
                    }
                }
            }
         }

         public IDisposable RegisterNotifyAction(Action<IEnumerable<SettingChange<T>>> action, SynchronizationContext synchronizationContext)
         {
            lock (_store._syncLock)
            {
               // The tuple pairs the action with the context it must run in. List.Remove finds it
               // again by Tuple's value equality, so if the same action and context are registered
               // twice, disposing one handle removes one entry.
               var actionInfo = Tuple.Create(synchronizationContext, action);
               _settingChangedActions.Add(actionInfo);
               _log.Info("Adding Registration for setting category {0}. Total Registration count = {1}", SettingCategory, _settingChangedActions.Count);

               // Disposing the returned object runs UnregisterNotifyAction for this entry.
               return Disposable.CreateWithFinaliser(() => UnregisterNotifyAction(actionInfo));
            }
         }

         private void UnregisterNotifyAction(Tuple<SynchronizationContext, Action<IEnumerable<SettingChange<T>>>> action)
         {
            lock (_store._syncLock)
            {
               _settingChangedActions.Remove(action);
               _log.Info("Removing Registration for setting category {0}. Total Registration count = {1}", SettingCategory, _settingChangedActions.Count);

               // When the last action goes, the holder and its statistics leave the store's
               // dictionary. A later registration for the same category starts again from an empty
               // record.
               if (_settingChangedActions.Count == 0)
               {
                  _store.UnregisterCategoryCallback(this);
               }
            }
         }

         public override List<ISettingStatistic> Statistics
         {
            get { return _statistics; }
         }

         public void UpdateStatistics(IEnumerable<ISetting<T>> settings)
         {
            // The list is replaced rather than mutated, so a caller holding the previous
            // Statistics list keeps a stable snapshot. Settings that are not Setting<T> are
            // dropped and get no recorded change count.
            _statistics = settings
               .OfType<Setting<T>>()
               .Select(s => new SettingStatistic { Key = s.Key, ChangeCount = s.ChangeCount })
               .Cast<ISettingStatistic>()               
               .ToList();
         }
      }

      /// <summary>
      /// Non-generic base for per-key holders, for the same reason as the category one.
      /// </summary>
      private abstract class SettingKeyRegistrationHolder
      {
         public SettingKeyRegistrationHolder(ISettingKey key)
         {
            SettingKey = key;
         }

         [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
         [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]        
         [ContractInvariantMethod]
         // ReSharper disable once UnusedMember.Local
         private void ContractInvariantMethod()
         {
            Contract.Invariant(SettingKey != null);
         }

         public ISettingKey SettingKey { get; private set; }

         public abstract void NotifySettingChange();

         public abstract ISettingStatistic Statistics { get; }
      }
      
      /// <summary>
      /// Per-key registration: the listeners for one key plus the last change count seen, used to
      /// decide whether a reload is a change.
      /// </summary>
      private class SettingKeyRegistrationHolder<T> : SettingKeyRegistrationHolder
      {
         [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
         [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
         [ContractInvariantMethod]
         // ReSharper disable once UnusedMember.Local
         private void ContractInvariantMethod()
         {
            Contract.Invariant(_store != null);
            Contract.Invariant(_settingChangedActions != null);
         }

         private readonly SettingStoreBase _store;                                

         private ISettingStatistic _statistics;

         private readonly List<Tuple<SynchronizationContext, Action<SettingChange<T>>>> _settingChangedActions = new List<Tuple<SynchronizationContext, Action<SettingChange<T>>>>();

         public SettingKeyRegistrationHolder(ISettingKey key, SettingStoreBase store)
            : base(key)
         {
            _store = store;
            // Starting at count 0 means the first value seen, stored or default, is reported
            // Added.
            UpdateStatistics(Maybe<Setting<T>>.Empty);
         }

         private SettingKey<T> TypedSettingKey
         {
            get
            {
               Contract.Assert(SettingKey is SettingKey<T>);
               return SettingKey as SettingKey<T>;
            }
         }

         public override void NotifySettingChange()
         {
            var key = (ISettingKey<T>)SettingKey;
            // TryGetSetting applies read permission and default fallback, so when no readable
            // setting is stored the comparison below sees the default.
            var setting = _store.TryGetSetting<T>(key);
            NotifySettingChange(setting);
         }

         [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
         public void NotifySettingChange(IMaybe<ISetting<T>> setting)
         {
            var key = (ISettingKey<T>) SettingKey;
            var previousValue = Statistics;
            SettingChange<T> settingChange = null;
            if (!setting.HasValue)
            {
               // A recorded count of 0 means no stored setting was seen. Deleted therefore needs a
               // recorded count above 0, and absence after absence or after a default raises
               // nothing.
               if (previousValue.ChangeCount > DefaultSettingChangeCount)
                  settingChange = new SettingChange<T>(key, SettingChangeType.Deleted, null);
            }
            else
            {
               var actualUnderlyingSetting = (Setting<T>)setting.Value;
               // Any value arriving on a recorded count of 0 is reported Added. This includes a
               // default setting, whose own count is also 0.
               if (previousValue.ChangeCount == DefaultSettingChangeCount)
               {
                  settingChange = new SettingChange<T>(key, SettingChangeType.Added, setting.Value);
               }
               else
               {                
                  // Updated is raised when the count rises or when the value falls back to the
                  // default. Example: recorded 3 and incoming 4 or 0 gives Updated, while incoming
                  // 3 gives no event.
                  if (actualUnderlyingSetting.ChangeCount > previousValue.ChangeCount
                      || actualUnderlyingSetting.ChangeCount == DefaultSettingChangeCount)
                  {
                     settingChange = new SettingChange<T>(key, SettingChangeType.Updated, setting.Value);
                  }
               }
            }
            
            // Statistics are refreshed before callbacks are posted, so the next notification
            // compares against this value rather than the previous one.
            UpdateStatistics(setting); 

            if (settingChange != null)
            {
               // Copied for the same reason as in the category holder: registrations change under
               // the store lock, which is not held here.
               foreach(var action in _settingChangedActions.ToList())
               {
                  // Per-iteration copy for the closure, needed with pre-C# 5 foreach semantics.
                  var localAction = action;
                  try
                  {                     
                     // As with the category holder, only a failure in Post is caught; the callback
                     // itself may run later on the context's own thread.
                     action.Item1.Post(_ => localAction.Item2(settingChange), null);
                  }
                  catch (Exception ex)
                  {
                     _log.Warning(ex, "An error occurred while calling registered setting change callback.");
                  }
               }
            }
         }

         public int PreviousChangeCount { get; private set; }

         public bool PreviousCanReadSetting { get; private set; }

         public IDisposable RegisterNotifyAction(Action<SettingChange<T>> action, SynchronizationContext synchronizationContext)
         {
            Contract.Ensures(Contract.Result<IDisposable>() != null);

            lock (_store._syncLock)
            {
               var actionInfo = Tuple.Create(synchronizationContext, action);
               _settingChangedActions.Add(actionInfo);
               _log.Info("Adding Registration for setting key {0}. Total Registration count = {1}", SettingKey, _settingChangedActions.Count);

               return Disposable.CreateWithFinaliser(() => UnregisterNotifyAction(actionInfo));
            }
         }

         private void UnregisterNotifyAction(Tuple<SynchronizationContext, Action<SettingChange<T>>> tuple)
         {
            lock (_store._syncLock)
            {
               _settingChangedActions.Remove(tuple);
               _log.Info("Removing Registration for setting key {0}. Total Registration count = {1}", SettingKey, _settingChangedActions.Count);

               // Same rule for keys: once no action remains the holder is dropped, and a new
               // registration starts again from count 0.
               if (_settingChangedActions.Count == 0)
               {
                  _store.UnregisterCallback(this);
               }
            }
         }

         public override ISettingStatistic Statistics
         {
            get { return _statistics; }
         }

         private void UpdateStatistics(IMaybe<ISetting<T>> setting)
         {
            // No value resets the record to count 0, so the next stored setting is reported Added.
            if (!setting.HasValue)
            {
               _statistics = new SettingStatistic { Key = SettingKey, ChangeCount = DefaultSettingChangeCount };
               return;
            }
            
            var existingSetting = (Setting<T>) setting.Value;
            _statistics = new SettingStatistic { Key = SettingKey, ChangeCount = existingSetting.ChangeCount };
         }
      }

      [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
      [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
      [ContractInvariantMethod]
      // ReSharper disable once UnusedMember.Local
      private void ContractInvariantMethod()
      {         
         Contract.Invariant(_getUserId != null);
         Contract.Invariant(_syncLock != null); 
         Contract.Invariant(_settingRegistrations != null); 
         Contract.Invariant(_settingCategoryRegistrations != null);
         Contract.Invariant(_systemClock != null);
         Contract.Invariant(_configuration != null);
      }

      private readonly object _syncLock = new object();

      /// <summary>
      /// These are concurrent dictionaries, yet compound steps such as get-or-add followed by
      /// adding an action are still done under _syncLock. Entries match by the key's and the
      /// category's own equality.
      /// </summary>
      private readonly ConcurrentDictionary<ISettingKey, SettingKeyRegistrationHolder> _settingRegistrations = new ConcurrentDictionary<ISettingKey, SettingKeyRegistrationHolder>();
      private readonly ConcurrentDictionary<ISettingCategory, SettingCategoryRegistrationHolder> _settingCategoryRegistrations = new ConcurrentDictionary<ISettingCategory, SettingCategoryRegistrationHolder>();

      /// <summary>
      /// No argument is checked here, but the invariants below expect getUserId, systemClock and
      /// configuration to be non-null.
      /// </summary>
      protected SettingStoreBase(string machine, Func<string> getUserId, ISystemClock systemClock, ISettingStoreConfiguration configuration)
      {
         _machine = machine;
         _getUserId = getUserId;
         _systemClock = systemClock;
         _configuration = configuration;
      }

      /// <summary>
      /// Gets the identifier of the current user.
      /// </summary>       
      [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
      public string GetUserId()
      {
         Contract.Ensures(Contract.Result<string>() != null);
         // The delegate runs on every call, so the value is not fixed for the store's lifetime.
         return _getUserId();
      }

      /// <summary>
      /// Gets the identifier of the host this store is running on.
      /// </summary>       
      public string Machine { get { return _machine; } }

      /// <summary>
      /// Gets the <see cref="ISystemClock"/> which should be used to retrive the current system time. For making tests easier to write.
      /// </summary>       
      public ISystemClock SystemClock { get { return _systemClock; }}

      /// <summary>
      /// Gets the configuration for this settings store. This object flows all the way down to each setting key, so can be used to customize per key behaviour.
      /// </summary>       
      public ISettingStoreConfiguration Configuration { get { return _configuration; } }

      /// <summary>
      /// Retrieves a list of current monitoring information for all settings currently being monitored.
      /// </summary>
      /// <returns>The list of all monitoring information.</returns>
      [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
      protected IEnumerable<ISettingStatistic> GetMonitoredSettingInformation()
      {
         Contract.Ensures(Contract.ForAll(Contract.Result<IEnumerable<ISettingStatistic>>(), c => c != null));

         var statistics = new List<ISettingStatistic>();
         lock (_syncLock)
         {
            foreach (var registration in _settingRegistrations)
            {
               _log.Verbose("Monitoring for changes to setting with key '{0}'.  Current ChangeCount is {1} ", registration.Key, registration.Value.Statistics.ChangeCount);
               statistics.Add(registration.Value.Statistics);
            }

            // The list is a copy, but its elements are the holders' statistics objects, which are
            // replaced rather than changed on each notification.
            return statistics;
         }
      }


      /// <summary>
      /// Retrieves the current monitoring information for all setting categories currently being monitored.
      /// </summary>
      /// <returns>The monitoring information grouped by category.</returns>
      [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
      protected ILookup<ISettingCategory, ISettingStatistic> GetMonitoredSettingCategoryInformation()
      {
         Contract.Ensures(Contract.Result<ILookup<ISettingCategory, ISettingStatistic>>() != null);
         Contract.Ensures(Contract.ForAll(Contract.Result<ILookup<ISettingCategory, ISettingStatistic>>(), c => c != null));         

         lock (_syncLock)
         {
            var statisticLookup = new lornelix.Linq.Lookup<ISettingCategory, ISettingStatistic>();
            foreach (var registration in _settingCategoryRegistrations)
            {
               _log.Verbose("Monitoring for changes to setting category '{0}'.  Currently monitoring {1} settings in category.", registration.Key, registration.Value.Statistics.Count);
               statisticLookup.AddEmpty(registration.Key);
               foreach (var setting in registration.Value.Statistics)
               {
                  statisticLookup.Add(registration.Key, setting);
               }
            }

            return statisticLookup;
         }
      }

      /// <summary>
      /// Allows external notifications of setting changes (intended to be called by pull or push API's).
      /// </summary>
      /// <param name="updatedSettings">Sequence of updated setting keys.</param>
      public void OnSettingChangeExternally(IEnumerable<ISettingKey> updatedSettings)
      {
         if (updatedSettings == null)
            throw new ArgumentNullException("updatedSettings");

         // Notification runs under _syncLock, so registrations and disposals wait until it
         // finishes.
         lock (_syncLock)
         {
            // Key listeners are notified before category listeners. Each holder reloads its
            // setting from the store, so only the key is needed here.
            foreach (var key in updatedSettings)
            {
               SettingKeyRegistrationHolder registration;
               if (_settingRegistrations.TryGetValue(key, out registration))
               {
                  _log.Info("Notifying for changes on setting with key '{0}'", key);
                  registration.NotifySettingChange();
               }
            }
         }

         // Settings are grouped by category so each affected category is notified once. Example:
         // keys a1 and a2 in category A plus b1 in B give two category notifications, not three.
         // This enumerates the sequence a second time, so a lazy sequence runs again.
         var settingCategoriesWithChanges = updatedSettings.ToLookup(k => k.Category);

         lock (_syncLock)
         {
            foreach (var category in settingCategoriesWithChanges)
            {
               var registrations = _settingCategoryRegistrations.Where(registration => registration.Key.Equals(category.Key)).Select(kvp => kvp.Value).ToList();
               if (registrations.Any())
               {
                  foreach (var registration in registrations)
                  {
                     registration.NotifySettingChange();
                  }
               }
            }
         }
      }
      
      #region Change Registration
      /// <summary>
      /// Registers for notification of changes to a specific setting.  Further notifications are only given if the setting value has changed.
      /// </summary>
      /// <typeparam name="T">The data type of the setting.</typeparam>
      /// <param name="key">The identifier of the setting to listen to changes for.</param>
      /// <param name="settingChangedCallback">Action called when the setting is changed.</param>
      /// <returns>
      /// An implementation of <see cref="IDisposable"/>.  When disposed the listener will stop receiving change notifications.
      /// </returns>
      /// <exception cref="ArgumentNullException">Throw if <paramref name="key"/> is a null reference.</exception>
      /// <exception cref="ArgumentNullException">Throw if <paramref name="settingChangedCallback"/> is a null reference.</exception>
      /// <exception cref="ObjectDisposedException">Thrown if the store is disposed.</exception>
      public IDisposable RegisterForSettingChange<T>(ISettingKey<T> key, Action<SettingChange<T>> settingChangedCallback)
      {
         // SynchronizationContext.Current is null on threads without a context, such as
         // thread-pool threads. The overload below then throws ArgumentNullException.
         return RegisterForSettingChange(key, settingChangedCallback, SynchronizationContext.Current);
      }

      /// <summary>
      /// Registers for notification of changes to a specific setting.  Further notifications are only given if the setting value has changed.
      /// </summary>
      /// <typeparam name="T">The data type of the setting.</typeparam>
      /// <param name="key">The identifier of the setting to listen to changes for.</param>
      /// <param name="settingChangedCallback">Action called when the setting is changed.</param>
      /// <param name="synchronizationContext">Context which callback should be invoked in. System will attempt to marshal if required.</param>
      /// <returns>
      /// An implementation of <see cref="IDisposable"/>.  When disposed the listener will stop receiving change notifications.
      /// </returns>
      /// <exception cref="ArgumentNullException">Throw if <paramref name="key"/> is a null reference.</exception>
      /// <exception cref="ArgumentNullException">Throw if <paramref name="settingChangedCallback"/> is a null reference.</exception>
      /// <exception cref="ArgumentNullException">Throw if <paramref name="synchronizationContext"/> is a null reference.</exception>
      /// <exception cref="ObjectDisposedException">Thrown if the store is disposed.</exception>
      [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
      public IDisposable RegisterForSettingChange<T>(ISettingKey<T> key, Action<SettingChange<T>> settingChangedCallback, SynchronizationContext synchronizationContext)
      {
         if (key == null)
            throw new ArgumentNullException("key");

         if (settingChangedCallback == null)
           throw new ArgumentNullException("settingChangedCallback");

         if (synchronizationContext == null)
            throw new ArgumentNullException("synchronizationContext");

         // Code Contracts treats the if-throw checks above as preconditions only when they come
         // before any other contract call, so this Ensures has to stay after them.
         Contract.Ensures(Contract.Result<IDisposable>() != null);

         // Checked here to fail early, and checked again under the lock in RegisterInternal
         // because disposal can happen in between.
         AssertNotDisposed();

         _log.Info("Registering for change notification on setting with key '{0}'", key);

         return RegisterInternal(key, settingChangedCallback, synchronizationContext);
      }

      /// <summary>
      /// Registers for notification of changes to a specific setting category.  
      /// Further notifications are only given if the data which that category retrieves has changed.
      /// </summary>
      /// <typeparam name="T">The data type of the setting category.</typeparam>
      /// <param name="category">The identifier of the setting category to listen to changes for.</param>
      /// <param name="settingCategoryChangedCallback">Action called when the setting is changed.</param>
      /// <returns>
      /// An implementation of <see cref="IDisposable"/>.  When disposed the listener will stop receiving change notifications.
      /// </returns>
      /// <exception cref="ArgumentNullException">Throw if <paramref name="category"/> is a null reference.</exception>
      /// <exception cref="ArgumentNullException">Throw if <paramref name="settingCategoryChangedCallback"/> is a null reference.</exception>
      /// <exception cref="ObjectDisposedException">Thrown if the store is disposed.</exception>
      public IDisposable RegisterForCategoryChange<T>(ISettingCategory<T> category, Action<IEnumerable<SettingChange<T>>> settingCategoryChangedCallback)
      {
          // Same rule as the key overload: a null SynchronizationContext.Current makes the call
          // throw ArgumentNullException.
          return RegisterForCategoryChange(category, settingCategoryChangedCallback, SynchronizationContext.Current);
      }

      /// <summary>
      /// Registers for notification of changes to a specific setting category.  
      /// Further notifications are only given if the data which that category retrieves has changed.
      /// </summary>
      /// <typeparam name="T">The data type of the setting category.</typeparam>
      /// <param name="category">The identifier of the setting category to listen to changes for.</param>
      /// <param name="settingCategoryChangedCallback">Action called when the setting is changed.</param>
      /// <param name="synchronizationContext">Context which callback should be invoked in. System will attempt to marshal if required.</param>
      /// <returns>
      /// An implementation of <see cref="IDisposable"/>.  When disposed the listener will stop receiving change notifications.
      /// </returns>
      /// <exception cref="ArgumentNullException">Throw if <paramref name="category"/> is a null reference.</exception>
      /// <exception cref="ArgumentNullException">Throw if <paramref name="settingCategoryChangedCallback"/> is a null reference.</exception>
      /// <exception cref="ArgumentNullException">Throw if <paramref name="synchronizationContext"/> is a null reference.</exception>
      /// <exception cref="ObjectDisposedException">Thrown if the store is disposed.</exception>
      [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
      public IDisposable RegisterForCategoryChange<T>(ISettingCategory<T> category, Action<IEnumerable<SettingChange<T>>> settingCategoryChangedCallback, SynchronizationContext synchronizationContext)
      {
         if (category == null)
            throw new ArgumentNullException("category");

         if (settingCategoryChangedCallback == null)
            throw new ArgumentNullException("settingCategoryChangedCallback");

         if (synchronizationContext == null)
            throw new ArgumentNullException("synchronizationContext");

         // Must stay after the if-throw checks for the same Code Contracts rule.
         Contract.Ensures(Contract.Result<IDisposable>() != null);

         AssertNotDisposed();

         _log.Info("Registering for change notification on category with id '{0}'", category.Id);

         return RegisterInternal(category, settingCategoryChangedCallback, synchronizationContext);
      }

      /// <summary>
      /// Notifies all registered for changes to a setting of its new value (if found).
      /// </summary>
      /// <typeparam name="T">The data type of the setting.</typeparam>
      /// <param name="key">The unique identifier for the setting.</param>         
      protected void NotifySettingChanged<T>(ISettingKey<T> key)
      {
         if (key == null)
            throw new ArgumentNullException("key");

         _log.Verbose("Notifying of change in setting with key '{0}'", key);

         // Holders are copied out with ToList and notified without taking _syncLock.
         foreach (var registration in _settingRegistrations
            .Where(registration => registration.Key.Equals(key))
            .Select(kvp => kvp.Value)
            .ToList())
         {
            var localRegistration = registration;
            localRegistration.NotifySettingChange();
         }
      }

      /// <summary>
      /// Notifies all registered for changes to a setting category of its new values.
      /// </summary>
      /// <typeparam name="T">The data type of the category (not imperative as we only need the identifier).</typeparam>
      /// <param name="category">The category (or an instance of a parent inheriting from it) containing the identifier for the setting category.</param>
      [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
      protected void NotifyCategoryChanged<T>(ISettingCategory category)
      {
         if (category == null)
            throw new ArgumentNullException("category");

         SettingCategoryRegistrationHolder registration;
         lock (_syncLock)
         {
            // If no listener is registered for the category, nothing is loaded from the store.
            if (!_settingCategoryRegistrations.TryGetValue(category, out registration))
               return;
         }

         _log.Verbose("Notifying of change in category with id '{0}'", category.Id);
         registration.NotifySettingChange();
      }

      /// <summary>
      /// Retrieves the default setting.
      /// </summary>
      /// <typeparam name="T">The type of the setting.</typeparam>      
      /// <param name="key">The key of the setting to retrieve..</param>      
      /// <returns>The default setting, if one is set.</returns>
      private Maybe<ISetting<T>> GetDefaultSetting<T>(ISettingKey<T> key)
      {
         if (key.Default.HasValue)
         {
            var securityInformation = GetDefaultSecurityInformation(key);
            // A default setting has change count 0, the key's Id as its name, no data exception,
            // no upgrade flag and null tags. It is built anew on each call.
            return Maybe.Create<ISetting<T>>(new Setting<T>(key, key.Id, key.Default.Value, null, securityInformation, DefaultSettingChangeCount, false, null));
         }

         return Maybe.Empty;
      }

      /// <summary>
      /// Retrieves the default security information for a setting, as transformed by the configuration for its key.
      /// </summary>
      /// <typeparam name="T">The type of the setting.</typeparam>
      /// <param name="key">The key of the setting.</param>
      /// <returns>The default security information for the setting.</returns>
      public ISecurityInformation GetDefaultSecurityInformation<T>(ISettingKey<T> key)
      {
         // Each key's configuration may transform the store-wide default security, so two keys in
         // one store can get different defaults.
         return Configuration.GetConfigurationForKey(key).TransformSecurityInformation(DefaultSecurityInformation);
      }

      /// <remarks>
      /// Internal setting registration information does not contain any exception handling and therefore
      /// must be called from exception handling code.
      /// </remarks>
      [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
      [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
      private IDisposable RegisterInternal<T>(ISettingKey<T> key, Action<SettingChange<T>> settingChangedCallback, SynchronizationContext synchronizationContext)
      {
         lock (_syncLock)
         {
            // Repeated under _syncLock, which Dispose also takes, so no registration is added once
            // disposal has completed.
            AssertNotDisposed();

            // GetOrAdd reuses an existing holder for an equal key, so several listeners share one
            // holder and one recorded change count.
            var typedRegistration = _settingRegistrations.GetOrAdd(key, k => new SettingKeyRegistrationHolder<T>(k, this)) as SettingKeyRegistrationHolder<T>;

            try
            {               
               var setting = TryGetSetting(key);
               if (setting.HasValue)
               {
                  _log.Verbose("Existing setting value for key '{0}' was found and will be used in registration callback.", key);
                  var settingChange = new SettingChange<T>(key, SettingChangeType.Added, setting.Value);
                  // Send runs the initial callback synchronously, while _syncLock is held. The
                  // caller therefore has the current value, stored or default, before the
                  // registration handle is returned.
                  synchronizationContext.Send(_ => settingChangedCallback.Invoke(settingChange), null);
               }
               else
               {
                  _log.Verbose("No existing setting value for key '{0}' was found and no default value for key was set.  Registration callback has not been called.", key);
               }

               // Syncs the holder's record with the value just delivered. Existing listeners see a
               // change only if this differs from what they had. The new action is added
               // afterwards, so it is not sent the same value a second time.
               typedRegistration.NotifySettingChange(setting);
            } 
            catch (Exception ex)
            {
               _log.Error(ex, "An error occurred while trying to fetch setting for key '{0}' during setting registration", key);
            }

            return typedRegistration.RegisterNotifyAction(settingChangedCallback, synchronizationContext);            
         }                  
      }

      private void UnregisterCallback(SettingKeyRegistrationHolder registration)
      {         
         _log.Verbose("Unregistering callback registration for key '{0}'", registration.SettingKey);
         lock (_syncLock)
         {
            _settingRegistrations.TryRemove(registration.SettingKey, out registration);            
         }
      }

      private void UnregisterCategoryCallback(SettingCategoryRegistrationHolder registration)
      {
         _log.Verbose("Unregistering callback registration for category '{0}'", registration.SettingCategory.Id);
         lock (_syncLock)
         {
            _settingCategoryRegistrations.TryRemove(registration.SettingCategory, out registration);
         }
      }

      /// <remarks>
      /// Internal setting registration information does not contain any exception handling and therefore
      /// must be called from exception handling code.
      /// </remarks>
      [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
      private IDisposable RegisterInternal<T>(ISettingCategory<T> category, Action<IEnumerable<SettingChange<T>>> settingCategoryChangedCallback, SynchronizationContext synchronizationContext)
      {
         lock (_syncLock)
         {
            AssertNotDisposed();

            var typedRegistration = _settingCategoryRegistrations.GetOrAdd(category, k => new SettingCategoryRegistrationHolder<T>(k, this)) as SettingCategoryRegistrationHolder<T>;

            try
            {          
               var settings = GetSettingsForCategory<T>(category);
               // Unlike the key registration, the category callback is always called, with an
               // empty sequence when the category has no readable settings. The Select is lazy and
               // is evaluated when the callback enumerates it.
               var settingsAsChanges = settings.Select(s => new SettingChange<T>(s.Key, SettingChangeType.Added, s));
               synchronizationContext.Send(_ => settingCategoryChangedCallback.Invoke(settingsAsChanges), null);

               // Syncs the record after the initial callback and before the new action is added,
               // so that action is not sent these settings again as Added.
               typedRegistration.NotifySettingChange(settings);
            }
            catch (Exception ex)
            {
               // Load and callback failures are swallowed here too; the handle is still returned
               // below.
               _log.Error(ex, "An error occurred while trying to fetch settings for category '{0}' during category registration", category);
            }

            return typedRegistration.RegisterNotifyAction(settingCategoryChangedCallback, synchronizationContext);
         }
      }
      #endregion
      #region Disposable Stuff

      /// <summary>
      /// Indicates if this instance has been disposed.
      /// </summary>
      protected bool IsDisposed { get { return _disposed; } }

      /// <summary>
      /// Checks if the current instance is disposed, throwing <see cref="ObjectDisposedException"/> if it is.
      /// </summary>
      protected void AssertNotDisposed()
      {
         if (_disposed)
         {
            throw new ObjectDisposedException(String.Format(CultureInfo.InvariantCulture, "Cannot access {0} after it has been disposed.", GetType().Name));
         }
      }

      // This method should not throw exceptions (apart from debug assertions which throw in debug only).  
      // If it does this may bring down the application.
      private void Dispose(bool disposing)
      {
         // Dispose is idempotent, and a second call returns here. _disposed is set last, under the
         // lock, after both cleanup steps.
         lock (_syncLock)
         {
            if (_disposed)
               return;

            if (disposing)
            {
               DisposeManagedResources();
            }

            DisposeUnmanagedResources();

            _disposed = true;
         }
      }

      [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "lornelix.Diagnostics.Development.Fail(System.String)")]
      protected virtual void DisposeManagedResources()
      {
          // Monitor locks are reentrant, so taking _syncLock again while Dispose holds it does not
          // block.
          lock (_syncLock)
          {
              // Registrations still present at disposal mean their handles were never disposed.
              // They are reported but left in place.
              var registrationCount = _settingRegistrations.Count;
              if (registrationCount > 0)
              {
                  var message = string.Format(CultureInfo.InvariantCulture, "Setting registration for the following keys were not unregistered: {0}", String.Join(",", _settingRegistrations.Values.Select(r => r.SettingKey.Id).ToArray()));
                  Development.Fail(message);
                  _log.Error(message);
              }

              var registrationCategoryCount = _settingCategoryRegistrations.Count;
              if (registrationCategoryCount > 0)
              {
                  var message = string.Format(CultureInfo.InvariantCulture, "Setting registration for the following categories were not unregistered: {0}", String.Join(",", _settingCategoryRegistrations.Values.Select(r => r.SettingCategory.Id).ToArray()));
                  Development.Fail(message);
                  _log.Error(message);
              }
          }
      }

      /// <summary>
      /// Empty hook for subclasses; Dispose runs it after the managed cleanup.
      /// </summary>
      protected virtual void DisposeUnmanagedResources()
      {
      }

      public void Dispose()
      {
         Dispose(true);
         // No finaliser is declared here; this stops one declared by a subclass from running after
         // explicit disposal.
         GC.SuppressFinalize(this);
      }

      #endregion

      #region Getters
      /// <summary>
      /// Retrieves a list of all known settings in a given category which have read permissions.
      /// </summary>
      /// <typeparam name="T">Required so the underlying request is of the correct type.</typeparam>
      /// <param name="category">The category stating which settings should be retrieved.</param>
      /// <returns>Returns a list of all known settings in a given category which have read permissions.</returns>
      public IEnumerable<ISetting<T>> GetSettingsForCategory<T>(ISettingCategory<T> category)
      {
         if (category == null)
            throw new ArgumentNullException("category");

         try
         {
            IList<ISetting<T>> settings;
            if (TryFindSettingByCategory(category, out settings))
            {
               // Materialised once so the logged counts and the returned list agree, and the
               // permission filter is not re-run each time the result is enumerated.
               var readPermission = settings.Where(setting => setting.SecurityInformation.CanReadSetting.HasPermission).ToList();
               _log.Verbose("GetSettingsForCategory '{0}': {1} settings with read permission, {2} settings without read permission",  category, readPermission.Count, settings.Count - readPermission.Count);
               return readPermission;
            }

            _log.Verbose("GetSettingsForCategory '{0}': No settings found", category);
            return Enumerable.Empty<ISetting<T>>();
         }
         catch (Exception ex)
         {
            // Any failure, including one from the subclass lookup, is wrapped with the category
            // attached.
            throw new SettingCategoryException(string.Format(CultureInfo.CurrentCulture, "An error occurred while trying to get settings with category '{0}'.", category), ex, category);
         }
      }

      /// <summary>
      /// Attempts to retrieve a specific setting with read permissions.
      /// </summary>
      /// <typeparam name="T">Required so the underlying request is of the correct type.</typeparam>
      /// <param name="key">The key of the setting being retrieved.</param>
      /// <returns>Returns the setting if one is found and the current user has read permissions to, otherwise the default setting if one is set, otherwise an empty value.</returns>
      public IMaybe<ISetting<T>> TryGetSetting<T>(ISettingKey<T> key)
      {
         if (key == null)
            throw new ArgumentNullException("key");
         
         try
         {
            ISetting<T> setting;
            if (TryFindSettingByKey(key, out setting))
            {
               // A setting the user cannot read is treated as absent and falls through to the
               // key's default. The "not found" log line below is written in both cases.
               if (setting.SecurityInformation.CanReadSetting.HasPermission)
               {
                  _log.Verbose("Setting found for key '{0}'.", key);
                  return Maybe.Create(setting);
               }
               _log.Verbose("Setting found for key '{0}', but read permissions not granted.", key);
            }

            _log.Verbose("Setting not found for key '{0}'", key);
            
            var defaultSetting = GetDefaultSetting(key);
            if (defaultSetting.HasValue)
            {
               _log.Verbose("Default value for key '{0}' is set so will be used.", key);
               return defaultSetting;
            }

            return Maybe<ISetting<T>>.Empty;
         }
         catch (Exception ex)
         {
            // Any failure during lookup or default building is wrapped with the key attached.
            throw new SettingException(string.Format(CultureInfo.CurrentCulture, "An error occurred while trying to get setting with key '{0}'.", key), ex, key);
         }
      }

      /// <summary>
      /// Attempts to retrieve a specific setting with read permissions.
      /// </summary>
      /// <typeparam name="T">Required so the underlying request is of the correct type.</typeparam>
      /// <param name="key">The key of the setting being retrieved.</param>
      /// <exception cref="SettingNotFoundException">If setting with supplied key not found.</exception>   
      /// <exception cref="SecurityException">If restrictions prevent reading setting.</exception>   
      /// <returns>Returns the previously set value if one is found and the current user has read permissions, otherwise the default value.</returns>
      public ISetting<T> GetSetting<T>(ISettingKey<T> key)
      {
         try
         {
            ISetting<T> setting;
            if (TryFindSettingByKey(key, out setting))
            {
               // Unlike TryGetSetting, a stored but unreadable setting makes Demand throw
               // SecurityException instead of falling back to the default.
               setting.SecurityInformation.CanReadSetting.Demand();
               _log.Verbose("Setting found for key '{0}'.", key);
               return setting;
            }

            var defaultSetting = GetDefaultSetting(key);
            if (defaultSetting.HasValue)
            {
               _log.Verbose("Setting not found for key '{0}' but default value is set so will be used.", key);
               return defaultSetting.Value;
            }

            throw new SettingNotFoundException(key);
         }
         catch (SettingNotFoundException)
         {
            throw;
         }
         catch (SecurityException)
         {
            throw;
         }
         catch (Exception ex)
         {
            throw new SettingException(string.Format(CultureInfo.CurrentCulture, "An error occurred while trying to get setting with key '{0}'.", key), ex, key);
         }
      }


      /// <summary>
      /// Retrieves a list of all known settings in a given category regardless of read permissions.
      /// </summary>
      /// <typeparam name="T">Required so the underlying request is of the correct type.</typeparam>
      /// <param name="category">The category stating which settings should be retrieved.</param>
      /// <returns>Returns a list of all known settings in a given category regardless of read permissions.</returns>      
      public IEnumerable<ISetting<T>> GetSettingsForCategoryBypassingPermissions<T>(ISettingCategory<T> category)
      {
         if (category == null)
            throw new ArgumentNullException("category");

         try
         {
            IList<ISetting<T>> settings;
            if (TryFindSettingByCategory(category, out settings))
            {
               _log.Verbose("GetSettingsForCategory '{0}': {1} settings found", category, settings.Count);
               return settings;
            }
            
            _log.Verbose("GetSettingsForCategory '{0}': No settings found", category);
            return Enumerable.Empty<ISetting<T>>();
         }
         catch (Exception ex)
         {
            throw new SettingCategoryException(string.Format(CultureInfo.CurrentCulture, "An error occurred while trying to get settings with category '{0}'.", category), ex, category);
         }       
      }

      /// <summary>
      /// Attempts to retrieve a specific setting.  Unlike <see cref="GetSetting{T}"/> this method will not enforce any security settings on reading the setting.
      /// </summary>
      /// <typeparam name="T">Required so the underlying request is of the correct type.</typeparam>
      /// <param name="key">The key of the setting being retrieved.</param>
      /// <exception cref="SettingNotFoundException">If setting with supplied key not found.</exception>   
      /// <returns>Returns the setting if one is found.</returns>
      public ISetting<T> GetSettingBypassingPermissions<T>(ISettingKey<T> key)
      {
         try
         {
            ISetting<T> setting;
            if (TryFindSettingByKey(key, out setting))
            {
               _log.Verbose("Setting found for key '{0}'.", key);
               return setting;
            }

            // The default is used only when nothing is stored; permissions play no part here.
            var defaultSetting = GetDefaultSetting(key);
            if (defaultSetting.HasValue)
            {
               _log.Verbose("Setting not found for key '{0}' but default value is set so will be used.", key);
               return defaultSetting.Value;
            }

            throw new SettingNotFoundException(key);
         }
         catch (SettingNotFoundException)
         {
            throw;
         }
         catch (Exception ex)
         {
            throw new SettingException(string.Format(CultureInfo.CurrentCulture, "An error occurred while trying to get setting with key '{0}'.", key), ex, key);
         }
      }
      #endregion

      #region Setters

      /// <summary>
      /// Attempts to create a write lock for modifying a setting with specific key; guarenteeing no other locks exist for that setting.
      /// </summary>
      /// <param name="key">The unique key of the setting that we need a write lock for.</param>
      /// <returns>Returns the lock if it could be acquired, otherwise an empty value.</returns>
      /// <remarks>
      /// This method will wait indefinetly for a lock (although requests are timed out by default/over the web); this may cause a UI to be blocked waiting for an indefinite period.
      /// Its recommended that a timeout is added by the user to the method if there is a possibility of deadlock due to multiple ordering of locking.
      /// </remarks>
      public virtual DisposableMaybe<ISettingLockToken<T>> TryGetLock<T>(ISettingKey<T> key)
      {
         try
         {
            // Only denial, an existing lock and an unsupported operation become an empty result.
            // Any other exception from GetLock propagates.
            return DisposableMaybe.Create(GetLock(key));
         }
         catch (SecurityException)
         {
            return DisposableMaybe.Empty;
         }
         catch (SettingLockedException)
         {
            return DisposableMaybe.Empty;
         }
         catch(NotSupportedException)
         {
            return DisposableMaybe.Empty;
         }
      }

      /// <summary>
      /// Creates a <see cref="SettingLockInfo"/> of the identity of the caller.
      /// </summary>
      /// <returns></returns>      
      [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
      protected SettingLockInfo GetNewSettingLockInfo()
      {
         // Records who took the lock, from which machine and when, using the injectable clock.
         return new SettingLockInfo(GetUserId(), Machine, SystemClock.Now);
      }

      /// <summary>
      /// Acquires a write lock for the setting with the given key and adds a new setting while holding it.
      /// </summary>
      /// <typeparam name="T">Required so the underlying request is of the correct type.</typeparam>
      /// <param name="key">The unique key of the setting that we need a write lock for.</param>
      /// <param name="name">The value of the named setting.</param>
      /// <param name="value">The value of the setting to be added.</param>
      /// <param name="securityInformation">The value of the setting to be added.</param>
      /// <param name="tags">The tags of the setting to be added</param>
      /// <returns>The saved setting.</returns>
      /// <exception cref="SecurityException">If restrictions prevent acquiring a lock.</exception>   
      /// <exception cref="SettingLockedException">If setting with supplied key is already locked.</exception>   
      /// <exception cref="ArgumentNullException">If the setting is null.</exception>      
      public ISetting<T> AddSetting<T>(ISettingKey<T> key, String name, T value, ISecurityInformation securityInformation, IEnumerable<ISettingTag> tags)
      {
         // The using block releases the lock once the add completes or throws.
         using (var lockToken = GetLock(key))
         {
            return AddSetting(lockToken, name, value, securityInformation, tags);
         }
      }

      /// <summary>
      /// Adds a new setting with locking.
      /// </summary>
      /// <typeparam name="T">Required so the underlying request is of the correct type.</typeparam>
      /// <param name="lockToken">A token representing a previously aquired write lock for the given setting.</param>
      /// <param name="name">The value of the named setting.</param>
      /// <param name="value">The value of the setting to be added.</param>
      /// <param name="securityInformation">The value of the setting to be added.</param>
      /// <param name="tags">The tags of the setting to be added</param>
      /// <returns>The setting that was added.</returns>
      /// <exception cref="ArgumentNullException">If an argument is null.</exception>
      /// <exception cref="SecurityException">If restrictions prevent saving the setting or if the lock cannot be taken.</exception>      
      /// <exception cref="SettingLockedException">If setting for given key has already been locked for writing.</exception>      
      /// <exception cref="SettingSaveException">If one or more errors occur when trying to save.</exception>
      public ISetting<T> AddSetting<T>(
          ISettingLockToken<T> lockToken,
          String name,
          T value,
          ISecurityInformation securityInformation,
          IEnumerable<ISettingTag> tags)
      {
         if (lockToken == null)
            throw new ArgumentNullException("lockToken");

         if (value == null)
            throw new ArgumentNullException("value");

         if (securityInformation == null)
            throw new ArgumentNullException("securityInformation");

         if (tags == null)
            throw new ArgumentNullException("tags");

         // Lock ownership is checked before anything is built or stored.
         AssertLockHeld(lockToken);            

         // New settings start at count 1, so key listeners, which read 0 as no stored setting,
         // report them as Added.
         Setting<T> setting = new Setting<T>(lockToken.Key, name, value, null, securityInformation, NewSettingChangeCount, false, tags);

         _log.Info("Adding new setting with key '{0}'", lockToken.Key);
         AddSetting(setting);

         // Notifications run after the store write so listeners reload the new value. They run on
         // the calling thread, and the listener callbacks are posted.
         NotifySettingChanged(lockToken.Key);
         NotifyCategoryChanged<T>(lockToken.Key.Category);

         return setting;
      }


      /// <summary>
      /// Updates an existing setting with locking.
      /// </summary>
      /// <typeparam name="T">Required so the underlying request is of the correct type.</typeparam>
      /// <param name="lockToken">A token representing a previously aquired write lock for the given setting.</param>
      /// <param name="setting">The setting to be saved.</param>
      /// <exception cref="ArgumentNullException">If <paramref name="setting"/> is null.</exception>
      /// <exception cref="SecurityException">If restrictions prevent saving the setting or if the lock cannot be taken.</exception>      
      /// <exception cref="SettingLockedException">If setting for given key has already been locked for writing.</exception>      
      /// <exception cref="SettingSaveException">If one or more errors occur when trying to save.</exception>
      public void UpdateSetting<T>(ISettingLockToken<T> lockToken, ref ISetting<T> setting)
      {
         if (lockToken == null) throw new ArgumentNullException("lockToken");
         if (setting == null) throw new ArgumentNullException("setting");

         AssertLockHeld(lockToken);            

         // A token for one key cannot be used to save another key's setting.
         if (!lockToken.Key.Equals(setting.Key))
            throw new SettingSaveException(setting.Key,
                string.Format(CultureInfo.CurrentCulture, "The lock token key '{0}' does not match setting key '{1}'", lockToken.Key, setting.Key));

         ISetting<T> existingSetting;
         if (!TryFindSettingByKey(setting.Key, out existingSetting))
            throw new SettingNotFoundException(setting.Key);

         // Edit permission is taken from the stored setting, not from the security information
         // carried by the incoming one.
         existingSetting.SecurityInformation.CanEditSetting.Demand();

         _log.Info("Updating setting with key '{0}'", lockToken.Key);
         // The ref argument is replaced with the subclass's result, so the caller ends up holding
         // what was saved rather than what it passed in.
         setting = UpdateSetting(setting);

         NotifySettingChanged(lockToken.Key);
         NotifyCategoryChanged<T>(lockToken.Key.Category);
      }

      /// <summary>
      /// Deletes the stored setting for setting.Key. A missing setting is logged and is not an
      /// error.
      /// </summary>
      public void DeleteSetting<T>(ISetting<T> setting)
      {
         if (setting == null) throw new ArgumentNullException("setting");

         try
         {
            _log.Info("Attempting to delete setting with key '{0}'", setting.Key);

            ISetting<T> existingSetting;
            if (TryFindSettingByKey(setting.Key, out existingSetting))
            {
               // Delete permission likewise comes from the stored copy, while the caller's own
               // setting object is what is passed to DeleteSettingInternal.
               existingSetting.SecurityInformation.CanDeleteSetting.Demand();

               _log.Info("Setting found. Deleting setting with key '{0}'", setting.Key);
               DeleteSettingInternal(setting);
            }
            else
            {
               _log.Info("Setting not found so nothing to delete for key '{0}'", setting.Key);
            }

            // Listeners are notified whether or not anything was deleted. When nothing was stored
            // before, key listeners with a recorded count of 0 see no change.
            NotifySettingChanged(setting.Key);
            NotifyCategoryChanged<T>(setting.Key.Category);
         }
         catch (SettingLockedException)
         {
            // Need to rethrow before SecurityException is caught below.
            throw;
         }
         catch (SecurityException)
         {
            // Need to rethrow before general exception is caught.
            throw;
         }
         catch (Exception ex)
         {
            // Every other failure is wrapped with the key attached.
            throw new SettingDeleteException(setting.Key, ex);
         }
      }
      #endregion

      #region Data

      /// <summary>
      /// Builds a <see cref="ISetting{T}"/> which is valid for use by client code and can be immediately persisted to a data store.
      /// </summary>
      /// <typeparam name="T">Type of the value in the setting.</typeparam>
      /// <param name="key">The unique identifier of the setting required for lookup and security checking.</param>
      /// <param name="name">The name of the setting.</param>
      /// <param name="data">The value which this setting holds.</param>
      /// <param name="securityInformation">Security information about this setting.</param>
      /// <param name="changeCount">The number of times this setting has been changed.</param>
      /// <param name="tags">The tags associated with this setting.</param>
      /// <returns>A setting which is valid for use by client code and can be immediately persisted to a data store.</returns>
      /// <exception cref="ArgumentNullException">If the required parameters are null.</exception>
      protected static ISetting<T> BuildValidSetting<T>(ISettingKey<T> key, String name, T data, ISecurityInformation securityInformation, int changeCount, IEnumerable<ISettingTag> tags)
      {
         if (key == null) throw new ArgumentNullException("key");
         if (data == null) throw new ArgumentNullException("data");
         if (name == null) throw new ArgumentNullException("name");
         if (tags == null) throw new ArgumentNullException("tags");

         return new Setting<T>(key, name, data, null, securityInformation, changeCount, false, tags);
      }

      /// <summary>
      /// Builds a <see cref="ISetting{T}"/> which is valid for use by client code but requires upgrading.
      /// </summary>
      /// <typeparam name="T">Type of the value in the setting.</typeparam>
      /// <param name="key">The unique identifier of the setting required for lookup and security checking.</param>
      /// <param name="name">The name of the setting.</param>
      /// <param name="data">The value which this setting holds.</param>
      /// <param name="securityInformation">Security information about this setting.</param>
      /// <param name="changeCount">The number of times this setting has been changed.</param>
      /// <param name="tags">The tags associated with this setting.</param>
      /// <returns>A setting which is flagged as requiring an upgrade.</returns>      
      /// <exception cref="ArgumentNullException">If <paramref name="key"/>, <paramref name="data"/>, <paramref name="name"/> or <paramref name="tags"/> is null.</exception>
      protected static ISetting<T> BuildSettingUpgradeable<T>(ISettingKey<T> key, String name, T data, ISecurityInformation securityInformation, int changeCount, IEnumerable<ISettingTag> tags)
      {
         if (key == null) throw new ArgumentNullException("key");
         if (data == null) throw new ArgumentNullException("data");
         if (name == null) throw new ArgumentNullException("name");
         if (tags == null) throw new ArgumentNullException("tags");

         return new Setting<T>(key, name, data, null, securityInformation, changeCount, true, tags);
      }

      /// <summary>
      /// Builds a <see cref="ISetting{T}"/> holding the exception raised when retrieving its data instead of a value.
      /// </summary>
      /// <typeparam name="T">Type of the value in the setting.</typeparam>
      /// <param name="key">The unique identifier of the setting required for lookup and security checking.</param>
      /// <param name="name">The name of the setting.</param>      
      /// <param name="securityInformation">Security information about this setting.</param>
      /// <param name="changeCount">The number of times this setting has been changed.</param>
      /// <param name="dataException">The exception raised when retrieving the data for this setting.</param>
      /// <param name="tags">The tags associated with this setting.</param>
      /// <returns>A setting holding <paramref name="dataException"/> and the default value.</returns>      
      /// <exception cref="ArgumentNullException">If <paramref name="key"/>, <paramref name="name"/> or <paramref name="tags"/> is null.</exception>
      [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
      protected static ISetting<T> BuildSettingWithException<T>(ISettingKey<T> key, String name, ISecurityInformation securityInformation, int changeCount, Exception dataException, IEnumerable<ISettingTag> tags)
      {
         if(key == null)
            throw new ArgumentNullException("key");

         if (name == null)
            throw new ArgumentNullException("name");

         if (tags == null)
            throw new ArgumentNullException("tags");

         // The value is default(T), which is null for reference types, so readers must check the
         // held exception.
         return new Setting<T>(key, name, default(T), dataException, securityInformation, changeCount, false, tags);
      }

      /// <summary>
      /// Builds a <see cref="ISetting{T}"/> taking into consideration deserialisation versioning.
      /// </summary>
      /// <typeparam name="T">Type of the value in the setting.</typeparam>
      /// <param name="key">The unique identifier of the setting required for lookup and security checking.</param>
      /// <param name="name">The name of the setting.</param>      
      /// <param name="serialisedForm">The serialised form of the data.</param>
      /// <param name="serialisedVersion">The version of the data about to be deserialized.</param>
      /// <param name="securityInfo">Security information about this setting.</param>
      /// <param name="currentChangeCount">The number of times this setting has been changed.</param>
      /// <param name="tags">The tags associated with this setting.</param>
      /// <returns>A <see cref="ISetting{T}"/> matching the correct type for the <paramref name="serialisedVersion"/>.</returns>      
      [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
      protected ISetting<T> GetSettingValue<T>(ISettingKey<T> key, String name, String serialisedForm, Version serialisedVersion, ISecurityInformation securityInfo, int currentChangeCount, IEnumerable<ISettingTag> tags)
      {
         ISetting<T> newSetting;
         try
         {
            // The converter comes from the key's configuration, so each key can deserialise and
            // version its data in its own way.
            var result = Configuration.GetConfigurationForKey(key).Converter.ConvertFromSerialisedForm<T>(serialisedForm, serialisedVersion);

            // Only Success and Upgraded yield a usable value. Both version failures yield a
            // setting carrying an exception instead of throwing.
            switch (result.Status)
            {
               case SettingDeserialisationResultStatus.Success:
                  _log.Verbose("Setting version ({0}) matches converter, creating normal setting.", serialisedVersion);
                  newSetting = BuildValidSetting(key, name, result.Value, securityInfo, currentChangeCount, tags);
                  break;
               // The value is usable, but the setting is built with its upgrade flag set.
               case SettingDeserialisationResultStatus.Upgraded:
                  _log.Verbose("Setting version ({0}) is lower than current version of the setting converter.  Changes will cause setting to be upgraded.", serialisedVersion);
                  newSetting = BuildSettingUpgradeable(key, name, result.Value, securityInfo, currentChangeCount, tags);
                  break;
               case SettingDeserialisationResultStatus.VersionTooLow:
                  _log.Warning("Setting version ({0}) is lower than supported by converter.  Setting will not be created.", serialisedVersion);
                  newSetting = BuildSettingWithException(key, name, securityInfo, currentChangeCount, new SettingVersionTooLowException(key), tags);
                  break;
               case SettingDeserialisationResultStatus.VersionTooHigh:
                  _log.Warning("Setting version ({0}) is higher than supported by converter.  Setting will not be created.", serialisedVersion);
                  newSetting = BuildSettingWithException(key, name, securityInfo, currentChangeCount, new SettingVersionTooHighException(key), tags);
                  break;
               default:
                  // This throw is caught by the catch below, so an unknown status also ends as a
                  // setting holding the exception.
                  throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "result.Status value '{0}' was unhandled", result.Status));
            }
         }
         catch (Exception ex)
         {
            // Deserialisation failures never propagate from this method. A setting is still
            // returned, holding the exception and default(T).
            _log.Error(ex, "An error occurred while trying to deserialise the setting. Setting cannot be created.");
            newSetting = BuildSettingWithException(key, name, securityInfo, currentChangeCount, ex, tags);
         }

         return newSetting;
      }
      #endregion

      #region Simple Wrapper around Add or UpdateSetting
      /// <summary>
      /// Updates an existing setting if one is found with the given key or adds a new one if not found.
      /// </summary>
      /// <typeparam name="T">The type of the setting.</typeparam>
      /// <param name="key">The key of the setting to use during the save.</param>
      /// <param name="name">The name of the setting.</param>      
      /// <param name="data">The value which this setting holds.</param>      
      /// <param name="securityInformation">The value of the security information to assign to the setting.</param>
      /// <param name="tags">The tags to assign to the setting.</param>
      /// <returns>The updated or newly added setting.</returns>
      public ISetting<T> AddOrUpdateSetting<T>(ISettingKey<T> key, String name, T data, ISecurityInformation securityInformation, IEnumerable<ISettingTag> tags)
      {         
         using (var lockToken = GetLock(key))
         {
            return AddOrUpdateSetting(lockToken, name, data, securityInformation, tags);
         }
      }

      /// <summary>
      /// Updates an existing setting if one is found with the key of the lock or adds a new one if not found.
      /// </summary>
      /// <typeparam name="T">The type of the setting.</typeparam>
      /// <param name="lockToken">A token representing a previously aquired write lock for the given setting.</param>
      /// <param name="name">The name of the setting.</param>      
      /// <param name="data">The value which this setting holds.</param>      
      /// <param name="securityInformation">The value of the security information to assign to the setting.</param>
      /// <param name="tags">The tags to assign to the setting.</param>
      /// <returns>The updated or newly added setting.</returns>
      public ISetting<T> AddOrUpdateSetting<T>(ISettingLockToken<T> lockToken, String name, T data, ISecurityInformation securityInformation, IEnumerable<ISettingTag> tags)
      {         
         // TryFindSettingByKey looks at the stored setting only, so the choice between update and
         // add does not depend on read permission or the key's default.
         ISetting<T> existingSetting;
         if (TryFindSettingByKey(lockToken.Key, out existingSetting))
         {
            var newSetting = existingSetting;            

            // The rebuilt setting keeps the stored setting's change count.
            newSetting = new Setting<T>(newSetting.Key, name, data, securityInformation, newSetting.ChangeCount, tags);
                        
            // UpdateSetting checks the lock, the key match and edit permission again, and replaces
            // newSetting with the saved result.
            UpdateSetting(lockToken, ref newSetting);
            return newSetting;
         }
         
         return AddSetting(lockToken, name, data, securityInformation, tags);         
      }
      #endregion
      #region Abstract Interface For Subclass

      /// <summary>
      /// Store-wide security for default settings, transformed per key by
      /// GetDefaultSecurityInformation.
      /// </summary>
      protected abstract ISecurityInformation DefaultSecurityInformation { get; }

      /// <summary>
      /// Retrieve all known setting with the given category.
      /// </summary>
      /// <typeparam name="T">The type which all settings will hold.</typeparam>
      /// <param name="category">The name of the category to lookuo.</param>
      /// <param name="settings">The settings with the requested category.</param>
      /// <returns>True if settings matching category can be found otherwize false and an empty list.</returns>
      protected abstract bool TryFindSettingByCategory<T>(ISettingCategory<T> category, out IList<ISetting<T>> settings);

      /// <summary>
      /// Retrieve a setting with a specific key.
      /// </summary>
      /// <typeparam name="T">The type of the setting to look up.</typeparam>
      /// <param name="key">The key of the setting to look up.</param>
      /// <param name="setting">The found setting, if operation succeeds.</param>
      /// <returns>True if the setting was found.</returns>      
      protected abstract bool TryFindSettingByKey<T>(ISettingKey<T> key, out ISetting<T> setting);

      /// <summary>
      /// Creates a lock which can be used while operating on a setting.
      /// </summary>
      /// <typeparam name="T">Type of the setting to perform a lock on.</typeparam>
      /// <param name="key">Key of the setting to perform a lock on.</param>      
      /// <returns>Returns an implementation of <see cref="ISettingLockToken{T}"/> which will exist until disposed or lost.</returns>
      /// <remarks>
      /// This method must check for an existing lock, none or broken, and remove before creating a new lock.   
      /// </remarks>
      public abstract ISettingLockToken<T> GetLock<T>(ISettingKey<T> key);

      /// <summary>
      /// Add a setting.
      /// All argument checking and constraint checking has already been performed.
      /// </summary>
      /// <typeparam name="T">Type of setting held.</typeparam>
      /// <param name="setting">A new setting.</param>      
      protected abstract void AddSetting<T>(ISetting<T> setting);

      /// <summary>
      /// Asserts that a specific setting key has a lock and throws if its not held.
      /// </summary>
      /// <typeparam name="T">Type of setting held.</typeparam>
      /// <param name="lockToken">A token representing a previously aquired write lock for the given setting.</param>      
      protected abstract void AssertLockHeld<T>(ISettingLockToken<T> lockToken);

      /// <summary>
      /// Update an existing setting.
      /// All argument checking and constraint checking has already been performed.
      /// </summary>
      /// <typeparam name="T">Type of setting held.</typeparam>
      /// <param name="setting">The setting to update.</param>
      /// <returns>The updated setting.</returns>
      protected abstract ISetting<T> UpdateSetting<T>(ISetting<T> setting);

      /// <summary>
      /// Delete an existing setting.
      /// All argument checking and constraint checking has already been performed.
      /// </summary>
      /// <typeparam name="T">Type of setting held.</typeparam>
      /// <param name="setting">The setting to delete.</param>
      protected abstract void DeleteSettingInternal<T>(ISetting<T> setting);

      #endregion

      /// <summary>
      /// Volatile so AssertNotDisposed, which reads it without the lock, sees the value set inside
      /// Dispose.
      /// </summary>
      private volatile bool _disposed;      
      /// <summary>
      /// One static logger shared by all stores and by the nested holder classes.
      /// </summary>
      private static readonly ILogger _log = LogManager.GetCurrentClassLogger();
   }
}

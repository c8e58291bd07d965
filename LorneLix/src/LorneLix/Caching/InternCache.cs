/*
 * Interns equal instances so callers share one object per value, while unused ones can still be
 * garbage-collected. Each cache maps a hash code to entries held by weak references. A lookup
 * scans that bucket for an equal live target and drops dead entries it passes. If none matches, it
 * stores the input and returns it. InternCache<T>, StringCache and StringCache2 each register
 * their Pack with the non-generic InternCache from their static constructor, so CompactAll prunes
 * every cache class that has been used so far. ReferenceCollector numbers distinct instances per
 * type, VoidReferenceCollector keeps nothing, and the JSON converter interns deserialized strings
 * through StringCache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace LorneLix.Caching
{
  public static class InternCache
  {
    /// <summary>
    /// Compaction callbacks from every cache class. The list is only touched under its own lock,
    /// because registration happens from static constructors that may run on any thread.
    /// </summary>
    private static readonly List<Action> _compactActions = [];
    internal static void RegisterCompactAllParticipant(Action compactCache)
    {
      lock (_compactActions) _compactActions.Add(compactCache);
    }
    public static void CompactAll()
    {
      Action[] actions;
      // The list is copied under the lock and run outside it, so callbacks don't hold the
      // registration lock, and a registration during the loop can't change the list being
      // iterated.
      lock (_compactActions) actions = _compactActions.ToArray();
      foreach (Action action in actions)
        action();
    }
  }
  /// <summary>
  /// One cache exists per closed type T, because static fields of a generic class are separate for
  /// each type argument. The class constraint lets a target be read back from WeakReference.Target
  /// with as.
  /// </summary>
  public static class InternCache<T>
    where T : class, IEquatable<T>
  {
    private static readonly Serilog.ILogger _logger = Serilog.Log.ForContext(typeof(InternCache<T>));
    static InternCache()
    {
      // Runs once per T, on first use of this closed type, so CompactAll only reaches caches that
      // already exist.
      InternCache.RegisterCompactAllParticipant(() => Pack());
    }
    /// <summary>
    /// Maps a hash code to every stored instance with that hash. Unequal values that collide share
    /// a bucket and are told apart by Equals. Entries are newest first, since additions use
    /// AddFirst.
    /// </summary>
    private static readonly Dictionary<int, LinkedList<WeakReference>> references = [];
    private static readonly object s_Lock = new();

    /// <summary>
    /// Returns an existing instance equal to baseline, or stores baseline and returns it. The fast
    /// path also reads the dictionary under s_Lock, and any exception falls back to returning baseline
    /// uncached, so callers always get a usable value.
    /// </summary>
    public static T GetReference(T baseline)
    {
      if (baseline is null)
        throw new ArgumentNullException(nameof(baseline));
      try
      {
        // The hash picks the bucket, so T's GetHashCode must agree with its Equals; otherwise
        // equal values land in different buckets and are stored twice.
        var hash = baseline.GetHashCode();
        // fast path
        LinkedList<WeakReference> bucket;
        lock (s_Lock)
        if (references.TryGetValue(hash, out bucket))
        {
          var node = bucket.First;
          while (node != null)
          {
            var w = node.Value;
            var outdated = false;
            // A null target means the instance was collected, so its node is dropped during the
            // scan.
            T target = w.Target as T;
            if (target is null)
              outdated = true;
            else if (baseline.Equals(target))
              return target;
            if (outdated)
            {
              // Dead nodes are unlinked under the bucket's own lock as well as s_Lock.
              lock (bucket)
              {
                // Next is read before Remove because a removed LinkedListNode no longer links into
                // the list, so reading it afterwards would end the walk early.
                var removingNode = node;
                node = node.Next;
                bucket.Remove(removingNode);
              }
            }
            else
              node = node.Next;
          }
        }
        // slow path
        lock (s_Lock)
        {
          // The lookup is repeated under s_Lock because another thread may have added an equal
          // instance since the fast pass released the lock.
          if (references.TryGetValue(hash, out bucket))
          {
            var node = bucket.First;
            while (node != null)
            {
              var w = node.Value;
              var outdated = false;
              T target = w.Target as T;
              if (target is not null)
              {
                if (baseline.Equals(target))
                  return target;
              }
              else
                outdated = true;
              if (outdated)
              {
                lock (bucket)
                {
                  var removingNode = node;
                  node = node.Next;
                  bucket.Remove(removingNode);
                }
              }
              else
                node = node.Next;
            }
            // No equal live instance exists, so the input becomes the shared one. It goes to the
            // front, so it is compared first on the next lookup.
            bucket.AddFirst(new WeakReference(baseline));
            return baseline;
          }
          else
          {
            // First value with this hash: the bucket is created and registered, then filled, all
            // under s_Lock.
            bucket = new LinkedList<WeakReference>();
            references.Add(hash, bucket);
            bucket.AddFirst(new WeakReference(baseline));
            return baseline;
          }
        }
      }
      catch(Exception ex)
      {
        // Any failure, for example from T's Equals or GetHashCode, is logged at debug level, and
        // the caller gets its own instance back unshared.
        _logger.Debug(ex, "While trying to get the string reference for {Baseline} an exception was thrown", baseline);
        return baseline;
      }
    }
    public static void SwapReference(ref T baseline)
    {
      if (baseline is null)
        throw new ArgumentNullException(nameof(baseline));
      // Replaces the caller's variable with the shared instance. For example, two separately built
      // equal values become the same object once both are swapped.
      baseline = GetReference(baseline);
    }
    /// <summary>
    /// Looks up a shared instance from a proxy value without building T first. T is only created
    /// through createFromProxy when no equal instance is found.
    /// </summary>
    public static T GetReferenceByProxy<TProxy>(TProxy proxy, Comparers.IProxyEqualityComparer<T, TProxy> equalityComparer, Func<TProxy, T> createFromProxy)
    {
      if (proxy is null)
        throw new ArgumentNullException(nameof(proxy));
      if (equalityComparer is null)
        throw new ArgumentNullException(nameof(equalityComparer));
      if (createFromProxy is null)
        throw new ArgumentNullException(nameof(createFromProxy));
      try
      {
        // The proxy's hash chooses the bucket, but a new instance is stored by GetReference under
        // T.GetHashCode. Later proxy lookups only find it when GetProxyHashCode returns the same
        // number as the created T's GetHashCode.
        var hash = equalityComparer.GetProxyHashCode(proxy);
        // fast path
        LinkedList<WeakReference> bucket;
        lock (s_Lock)
        if (references.TryGetValue(hash, out bucket))
        {
          var node = bucket.First;
          while (node != null)
          {
            var w = node.Value;
            var outdated = false;
            T target = w.Target as T;
            if (target is not null)
            {
              if (equalityComparer.Equals(target, proxy))
                return target;
            }
            else
              outdated = true;
            if (outdated)
            {
              lock (bucket)
              {
                var removingNode = node;
                node = node.Next;
                bucket.Remove(removingNode);
              }
            }
            else
              node = node.Next;
          }
        }
        // slow path
        lock (s_Lock)
        {
          if (references.TryGetValue(hash, out bucket))
          {
            var node = bucket.First;
            while (node != null)
            {
              var w = node.Value;
              var outdated = false;
              T target = w.Target as T;
              if (target is null)
                outdated = true;
              else if (equalityComparer.Equals(target, proxy))
                return target;
              if (outdated)
              {
                lock (bucket)
                {
                  var removingNode = node;
                  node = node.Next;
                  bucket.Remove(removingNode);
                }
              }
              else
                node = node.Next;
            }
          }
          // GetReference re-enters s_Lock on the same thread, which Monitor allows. It scans the
          // bucket of the created value again before storing it.
          return GetReference(createFromProxy(proxy));
        }
      }
      catch (Exception ex)
      {
        _logger.Debug(ex, "While trying to get the string reference for {Proxy} an exception was thrown", proxy);
        // The fallback builds a fresh uncached instance. If createFromProxy itself was the call
        // that threw, it runs again here, and a second exception reaches the caller.
        return createFromProxy(proxy);
      }
    }
    /// <summary>
    /// Prunes every bucket under s_Lock and drops buckets left empty. Exceptions are swallowed, so
    /// CompactAll goes on to the other caches.
    /// </summary>
    public static void Pack()
    {
      try
      {
        lock (s_Lock)
        {
          if (references.Count == 0)
            return;
          // Keys are gathered first and removed after the loop, because a Dictionary can't be
          // modified while it is enumerated. The capacity guesses a quarter of the buckets end up
          // empty; for example, 40 buckets give room for 11 keys.
          var removingList = new List<int>(references.Count / 4 + 1);
          foreach (var pair in references)
          {
            var bucket = pair.Value;
            ReleaseCollectedNodes(bucket);
            if (bucket.Count == 0)
              removingList.Add(pair.Key);
          }
          foreach (var key in removingList)
            references.Remove(key);
          // Wakes any thread waiting on s_Lock through Monitor.Wait.
          Monitor.PulseAll(s_Lock);
        }
      }
      catch (Exception)
      {
      }
    }
    /// <summary>
    /// Forgets every stored instance. Objects already handed out stay valid, but a later equal
    /// value is stored anew rather than matched to them.
    /// </summary>
    public static void Clear()
    {
      lock (s_Lock)
      {
        references.Clear();
      }
    }
    public static IEnumerable<T> Values
    {
      get
      {
        List<object> targets;
        lock (s_Lock)
        {
          // Targets are copied into a list under the lock. The list holds strong references, so
          // nothing in the snapshot is collected while the caller enumerates it.
          targets = references.Values.SelectMany(v => v).Select(x => x.Target).ToList();
        }
        // Null targets are filtered lazily outside the lock. The cast holds because only T
        // instances are ever added.
        return targets.Where(t => t is not null).Cast<T>();
      }
    }
    /// <summary>
    /// Used by Pack, which holds s_Lock. Removes nodes whose WeakReference is null or whose target
    /// is gone, reading Next before each Remove for the same reason as in GetReference.
    /// </summary>
    private static void ReleaseCollectedNodes(LinkedList<WeakReference> list)
    {
      if (list is null)
        return;
      if (0 < list.Count)
      {
        var node = list.First;
        while (node != null)
        {
          WeakReference w = node.Value;
          bool outdated = false;
          if (w is null)
            outdated = true;
          else if (w.Target is null)
            outdated = true;
          if (outdated)
          {
            var removingNode = node;
            node = node.Next;
            list.Remove(removingNode);
          }
          else
            node = node.Next;
        }
      }
    }
  }
  /// <summary>
  /// Assigns each distinct instance a number in order of first sight, kept separately for each
  /// static type T. Instances are compared by their own Equals and GetHashCode and are held by
  /// strong references.
  /// </summary>
  public class ReferenceCollector : IReferenceCollector
  {
    /// <summary>
    /// Outer map from type to per-type cache. Each value pairs the first stored instance with its
    /// index.
    /// </summary>
    private readonly Dictionary<Type, Dictionary<object, (object, int)>> caches = [];
    public (T, int) GetExistingOrAdd<T>(T instance)
    {
      if (instance is null)
        throw new ArgumentNullException(nameof(instance));
      Dictionary<object, (object, int)> foundCache;
      // The outer lock only guards finding or creating the per-type dictionary. The lock on that
      // dictionary guards its contents, so different types don't block each other.
      lock (caches)
      {
        if (!caches.TryGetValue(typeof(T), out foundCache))
        {
          foundCache = [];
          caches.Add(typeof(T), foundCache);
        }
      }
      lock(foundCache)
      {
        if(foundCache.TryGetValue(instance, out var obj))
        {
          return ((T)obj.Item1, obj.Item2);
        }
        // The index is the count before adding. The first distinct instance gets 0 and the next
        // gets 1. An equal later instance gets back the stored first one with its index.
        var newInstance = (instance, foundCache.Count);
        foundCache.Add(instance, (newInstance.instance, newInstance.Item2));
        return newInstance;
      }
    }
    /// <summary>
    /// Returns a new set of every stored (instance, index) pair for T, or an empty set if nothing
    /// of type T was added.
    /// </summary>
    public HashSet<(T, int)> GetAll<T>()
    {
      Dictionary<object, (object, int)> foundCache;
      lock (caches)
      {
        if (!caches.TryGetValue(typeof(T), out foundCache))
          return [];
      }
      lock (foundCache)
      {
        return new(foundCache.Values.Select(v => ((T)v.Item1, v.Item2)));
      }
    }
    /// <summary>
    /// Drops all per-type caches, so indexes start again from 0 on next use.
    /// </summary>
    public void Dispose()
    {
      caches.Clear();
    }
  }
  /// <summary>
  /// Keeps nothing: every instance comes back unchanged with index 0, and GetAll is always empty.
  /// </summary>
  public class VoidReferenceCollector : IReferenceCollector
  {
    public void Dispose()
    {
    }

    public HashSet<(T, int)> GetAll<T>()
    {
      return [];
    }

    public (T, int) GetExistingOrAdd<T>(T instance)
    {
      return (instance, 0);
    }
  }
  /// <summary>
  /// String-only version of InternCache&lt;T&gt;. Dead nodes on the fast path
  /// are removed under s_Lock.
  /// </summary>
  public static class StringCache
  {
    /// <summary>
    /// Buckets are keyed by string.GetHashCode, which in .NET Core differs between processes, so
    /// the layout only has meaning within one run.
    /// </summary>
    private static readonly Dictionary<int, LinkedList<WeakReference>> references = [];
    private static readonly object s_Lock = new();
    static StringCache()
    {
      InternCache.RegisterCompactAllParticipant(() => Pack());
    }

    public static string GetReference(string baseline)
    {
      if (baseline is null)
        throw new ArgumentNullException(nameof(baseline));
      try
      {
        var hash = baseline.GetHashCode();
        // fast path
        LinkedList<WeakReference> bucket;
        lock (s_Lock)
        if (references.TryGetValue(hash, out bucket))
        {
          var node = bucket.First;
          while (node != null)
          {
            var w = node.Value;
            var outdated = false;
            string target = w.Target as string;
            if (target is null)
              outdated = true;
            else if (baseline.Equals(target))
              return target;
            if (outdated)
            {
              var removingNode = node;
              node = node.Next;
              bucket.Remove(removingNode);
            }
            else
              node = node.Next;
          }
        }
        // slow path
        lock (s_Lock)
        {
          // Second scan under s_Lock, followed by the same add-to-front or new-bucket steps as
          // InternCache<T>.GetReference.
          if (references.TryGetValue(hash, out bucket))
          {
            var node = bucket.First;
            while (node != null)
            {
              var w = node.Value;
              var outdated = false;
              string target = w.Target as string;
              if (target is null)
                outdated = true;
              else if (baseline.Equals(target))
                return target;
              if (outdated)
              {
                var removingNode = node;
                node = node.Next;
                bucket.Remove(removingNode);
              }
              else
                node = node.Next;
            }
            bucket.AddFirst(new WeakReference(baseline));
            return baseline;
          }
          else
          {
            bucket = new LinkedList<WeakReference>();
            references.Add(hash, bucket);
            bucket.AddFirst(new WeakReference(baseline));
            return baseline;
          }
        }
      }
      catch
      {
        // Any exception returns the input uncached, without logging.
        return baseline;
      }
    }
    public static void SwapReference(ref string baseline)
    {
      // There is no null check here. GetReference throws ArgumentNullException when the variable
      // is null.
      baseline = GetReference(baseline);
    }
    public static void Clear()
    {
      lock (s_Lock)
        references.Clear();
    }
    /// <summary>
    /// Prunes dead nodes and removes empty buckets under s_Lock, with the same steps as
    /// InternCache&lt;T&gt;.Pack.
    /// </summary>
    public static void Pack()
    {
      try
      {
        lock (s_Lock)
        {
          if (references.Count == 0)
            return;
          var removingList = new List<int>(references.Count / 4 + 1);
          foreach (var pair in references)
          {
            var bucket = pair.Value;
            ReleaseCollectedNodes(bucket);
            if (bucket.Count == 0)
              removingList.Add(pair.Key);
          }
          foreach (var key in removingList)
            references.Remove(key);
          Monitor.PulseAll(s_Lock);
        }
      }
      catch (Exception)
      {
      }
    }
    private static void ReleaseCollectedNodes(LinkedList<WeakReference> list)
    {
      if (list is null)
        return;
      if (0 < list.Count)
      {
        var node = list.First;
        while (node != null)
        {
          WeakReference w = node.Value;
          bool outdated = false;
          if (w is null)
            outdated = true;
          else if (w.Target is null)
            outdated = true;
          if (outdated)
          {
            var removingNode = node;
            node = node.Next;
            list.Remove(removingNode);
          }
          else
            node = node.Next;
        }
      }
    }
  }
  /// <summary>
  /// Stores a single WeakReference&lt;string&gt; per hash while only one string has that hash, and
  /// switches to an array once unequal strings collide.
  /// </summary>
  public static class StringCache2
  {
    /// <summary>
    /// Each value is either a WeakReference&lt;string&gt; or a WeakReference&lt;string&gt;[]. The
    /// code tells the two apart with as.
    /// </summary>
    private static readonly Dictionary<int, object> references = [];
    private static readonly object s_Lock = new();
    static StringCache2()
    {
      InternCache.RegisterCompactAllParticipant(() => Pack());
    }

    public static string GetReference(string baseline)
    {
      if (baseline is null)
        throw new ArgumentNullException(nameof(baseline));

      // The whole lookup runs under s_Lock. The nested locks below re-enter it on the same thread,
      // which Monitor allows.
      lock (s_Lock)
      try
      {
        var hash = baseline.GetHashCode();

        object instancesObj;
        if (references.TryGetValue(hash, out instancesObj))
        {
          var instance = instancesObj as WeakReference<string>;

          if (instance is not null)
          {
            var target = instance.Target;
            // A dead single entry is reused for the new string instead of allocating a new
            // reference.
            if (target is null)
              instance.Target = baseline;
            else
            {
              if (baseline.Equals(target))
                return target;

              // Attention: performance degradation might be an issue here, need to check it
              var newArray = new WeakReference<string>[]
                {
                  new WeakReference<string>(baseline),
                  instance,
                };

              // The newcomer goes to index 0 and the old entry to index 1, so the bucket becomes a
              // two-element array.
              lock (s_Lock)
              {
                references[hash] = newArray;
              }
            }
            return baseline;
          }
          else
          {
            var arrayInstances = instancesObj as WeakReference<string>[];

            lock (s_Lock)
            {
              var outdatedCount = 0;

              try
              {
                // One pass either finds an equal live string or counts the dead slots.
                for (int i = 0; i < arrayInstances.Length; i++)
                {
                  var element = arrayInstances[i];
                  string elementTarget = element.Target;
                  if (elementTarget is null)
                    outdatedCount++;
                  else if (baseline.Equals(elementTarget))
                    return elementTarget;
                }

                if (0 < outdatedCount)
                {
                  // recycle the first null
                  for (int i = 0; i < arrayInstances.Length; i++)
                  {
                    if (arrayInstances[i].Target is null)
                    {
                      arrayInstances[i].Target = baseline;
                      return baseline;
                    }
                  }

                  // none was null
                  outdatedCount--;
                }
                else
                {
                  // With no dead slots, a copy one longer is made with the new string at index 0;
                  // for example, three live entries become four.
                  var newArray = new WeakReference<string>[arrayInstances.Length + 1];
                  newArray[0] = new WeakReference<string>(baseline);
                  Array.Copy(arrayInstances, 0, newArray, 1, arrayInstances.Length);
                  references[hash] = newArray;
                }
              }
              finally
              {
                // Purge in case outdated were found
                if (0 < outdatedCount)
                {
                  // Runs on every exit from the try, including the returns above. It rebuilds the
                  // array from the slots whose target is still set and stores it under the hash.
                  // An exception here is caught by the outer catch, which returns the input.
                  var newArray = new WeakReference<string>[arrayInstances.Length - outdatedCount];
                  var newArrayIndex = 0;
                  for (int i = 0; i < arrayInstances.Length; i++)
                  {
                    if (arrayInstances[i].Target is not null)
                    {
                      newArray[newArrayIndex] = arrayInstances[i];
                      newArrayIndex++;
                    }
                  }

                  references[hash] = newArray;
                }
              }
            }
            return baseline;
          }
        }

        // Reached only when the hash is absent.
        references.Add(hash, new WeakReference<string>(baseline));
        return baseline;
      }
      catch (Exception)
      {
        // Abort operating with cache - instead just return string
        return baseline;
      }
    }
    public static void SwapReference(ref string baseline)
    {
      baseline = GetReference(baseline);
    }
    public static void Clear()
    {
      lock (s_Lock)
        references.Clear();
    }
    /// <summary>
    /// Prunes under s_Lock. A dead single entry or an all-dead array removes the key, and a partly
    /// dead array is replaced by a compacted copy.
    /// </summary>
    public static void Pack()
    {
      try
      {
        lock (s_Lock)
        {
          if (references.Count == 0)
            return;

          var removingList = new List<int>(references.Count / 4 + 1);
          // Replacement arrays are collected and written after the loop, so the dictionary is not
          // changed while it is being enumerated.
          var arrayInstances = new Dictionary<int, WeakReference<string>[]>();

          foreach (var t in references)
          {
            var itemInstance = t.Value as WeakReference<string>;

            if (itemInstance is not null)
            {
              if (itemInstance.Target is null)
                removingList.Add(t.Key);
            }
            else
            {
              var itemsInstance = t.Value as WeakReference<string>[];

              var removingCount = 0;

              for (int i = 0; i < itemsInstance.Length; i++)
                if (itemsInstance[i].Target is null)
                  removingCount++;

              // For example, an array of three with one dead target gives a new array of two. If
              // all three are dead, the key is removed.
              if (removingCount == itemsInstance.Length)
                removingList.Add(t.Key);
              else if (0 < removingCount)
              {
                var newArray = new WeakReference<string>[itemsInstance.Length - removingCount];
                var newArrayIndex = 0;
                for (int i = 0; i < itemsInstance.Length; i++)
                {
                  if (itemsInstance[i].Target is not null)
                  {
                    newArray[newArrayIndex] = itemsInstance[i];
                    newArrayIndex++;
                  }
                }

                arrayInstances[t.Key] = newArray;
              }
            }
          }

          foreach (var key in removingList)
            references.Remove(key);

          foreach (var entry in arrayInstances)
            references[entry.Key] = entry.Value;

          Monitor.PulseAll(s_Lock);
        }
      }
      catch (Exception)
      {
      }
    }
  }
  /// <summary>
  /// Newtonsoft.Json converter that interns each deserialized string through StringCache, so equal
  /// strings across documents share one instance.
  /// </summary>
  public class StringReferenceConverter : Newtonsoft.Json.JsonConverter
  {
    public override bool CanConvert(Type objectType)
    {
      return objectType == typeof(string);
    }

    public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
    {
      if (reader.TokenType == Newtonsoft.Json.JsonToken.Null)
        return null;
      // String tokens are read directly. Any other token is loaded as a JToken and converted with
      // its explicit string cast; for example, a number token 5 becomes "5".
      string t = reader.TokenType == Newtonsoft.Json.JsonToken.String ? (string)reader.Value : (string)Newtonsoft.Json.Linq.JToken.Load(reader);
      return t is not null ? StringCache.GetReference(t) : null;
    }

    /// <summary>
    /// Writing is left to the serializer's default handling, so the serializer does not call
    /// WriteJson.
    /// </summary>
    public override bool CanWrite => false;

    public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
    {
      throw new NotSupportedException();
    }
  }
}

namespace lornelix.Caching
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using lornelix.Diagnostics;
#if WP8 || NET45 || NETFX_CORE
#endif
    using Comparers;

    public static class InternCache<T>
            where T : class, IEquatable<T>
    {
        static readonly Dictionary<int, LinkedList<WeakReference>> references = new Dictionary<int, LinkedList<WeakReference>>();

        static readonly object s_Lock = new object();

        static InternCache()
        {
            InternCache.RegisterCompactAllParticipant(() => Pack());
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static T GetReference(T baseline)
        {
            if (baseline == null)
            {
                throw new ArgumentNullException("baseline");
            }

            T returnValue;
            try
            {
                int key = baseline.GetHashCode();
                LinkedList<WeakReference> linkedListValue;

                //// First we test in read-only mode, removing any dead nodes that we find until we find a live on
                lock (s_Lock)
                if (references.TryGetValue(key, out linkedListValue))
                {
                    var currentNode = linkedListValue.First;
                    var needRemoval = false;

                    while (currentNode != null)
                    {
                        var weakReference = currentNode.Value;
                        needRemoval = false;
                        var stringValue = weakReference.Target as T;
                        if (stringValue == null)
                        {
                            needRemoval = true;
                        }
                        else if (baseline.Equals(stringValue))
                        {
                            return stringValue;
                        }

                        //// This logic is here because we can't remove while we're looping otherwise
                        //// it messes up our enumerator which then ruins our stack.
                        if (needRemoval)
                        {
                            lock (linkedListValue)
                            {
                                var removalNode = currentNode;
                                currentNode = currentNode.Next;
                                linkedListValue.Remove(removalNode);
                            }

                            continue;
                        }

                        currentNode = currentNode.Next;
                    }
                }

                //// Have to use a double locking pattern here because of the weak references might be GC'd at this point
                lock (s_Lock)
                {
                    // Test to see if it's truly unset
                    if (references.TryGetValue(key, out linkedListValue))
                    {
                        var currentNode = linkedListValue.First;
                        var needRemoval = false;

                        while (currentNode != null)
                        {
                            var weakReference = currentNode.Value;
                            needRemoval = false;
                            var stringValue = weakReference.Target as T;
                            if (stringValue == null)
                            {
                                needRemoval = true;
                            }
                            else if (baseline.Equals(stringValue))
                            {
                                return stringValue;
                            }

                            //// This logic is here because we can't remove while we're looping otherwise
                            //// it messes up our enumerator which then ruins our stack.
                            if (needRemoval)
                            {
                                lock (linkedListValue)
                                {
                                    var removalNode = currentNode;
                                    currentNode = currentNode.Next;
                                    linkedListValue.Remove(removalNode);
                                }

                                continue;
                            }

                            currentNode = currentNode.Next;
                        }

                        lock (linkedListValue)
                        {
                            linkedListValue.AddFirst(new WeakReference(baseline));
                        }
                        returnValue = baseline;
                    }
                    else
                    {
                        linkedListValue = new LinkedList<WeakReference>();
                        references.Add(key, linkedListValue);
                        linkedListValue.AddFirst(new WeakReference(baseline));
                        returnValue = baseline;
                    }
                }
            }
            catch (Exception x)
            {
                GLog.Verbose("While trying to get the string reference for {0} an exception was thrown: {1}", baseline, x.Message);
                returnValue = baseline;
            }

            return returnValue;
        }

        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId = "0#")]
        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static void SwapReference(ref T baseline)
        {
            if (baseline == null)
            {
                throw new ArgumentNullException("baseline");
            }

            baseline = GetReference(baseline);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static T GetReferenceByProxy<TProxy>(TProxy proxy, IProxyEqualityComparer<T, TProxy> equalityComparer, Func<TProxy, T> createFromProxy)
        {
            if (proxy == null)
            {
                throw new ArgumentNullException("proxy");
            }
            if (equalityComparer == null)
            {
                throw new ArgumentNullException("equalityComparer");
            }
            if (createFromProxy == null)
            {
                throw new ArgumentNullException("createFromProxy");
            }

            T returnValue;
            try
            {
                int key = equalityComparer.GetProxyHashCode(proxy);
                LinkedList<WeakReference> linkedListValue;

                //// First we test in read-only mode, removing any dead nodes that we find until we find a live on
                lock (s_Lock)
                if (references.TryGetValue(key, out linkedListValue))
                {
                    var currentNode = linkedListValue.First;
                    var needRemoval = false;

                    while (currentNode != null)
                    {
                        var weakReference = currentNode.Value;
                        needRemoval = false;
                        var stringValue = weakReference.Target as T;
                        if (stringValue == null)
                        {
                            needRemoval = true;
                        }
                        else if (equalityComparer.Equals(stringValue, proxy))
                        {
                            return stringValue;
                        }

                        //// This logic is here because we can't remove while we're looping otherwise
                        //// it messes up our enumerator which then ruins our stack.
                        if (needRemoval)
                        {
                            lock (linkedListValue)
                            {
                                var removalNode = currentNode;
                                currentNode = currentNode.Next;
                                linkedListValue.Remove(removalNode);
                            }

                            continue;
                        }

                        currentNode = currentNode.Next;
                    }
                }

                //// Have to use a double locking pattern here because of the weak references might be GC'd at this point
                lock (s_Lock)
                {
                    // Test to see if it's truly unset
                    if (references.TryGetValue(key, out linkedListValue))
                    {
                        var currentNode = linkedListValue.First;
                        var needRemoval = false;

                        while (currentNode != null)
                        {
                            var weakReference = currentNode.Value;
                            needRemoval = false;
                            var stringValue = weakReference.Target as T;
                            if (stringValue == null)
                            {
                                needRemoval = true;
                            }
                            else if (equalityComparer.Equals(stringValue, proxy))
                            {
                                return stringValue;
                            }

                            //// This logic is here because we can't remove while we're looping otherwise
                            //// it messes up our enumerator which then ruins our stack.
                            if (needRemoval)
                            {
                                lock (linkedListValue)
                                {
                                    var removalNode = currentNode;
                                    currentNode = currentNode.Next;
                                    linkedListValue.Remove(removalNode);
                                }

                                continue;
                            }

                            currentNode = currentNode.Next;
                        }
                    }

                    returnValue = GetReference(createFromProxy(proxy));
                }
            }
            catch (Exception x)
            {
                GLog.Verbose("While trying to get the string reference for {0} an exception was thrown: {1}", proxy, x.Message);
                returnValue = createFromProxy(proxy);
            }

            return returnValue;
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static void Pack()
        {
            try
            {
                lock (s_Lock)
                {
                    if (references.Count == 0)
                    {
                        return;
                    }

                    var keysToRemove = new List<int>(references.Count / 4 + 1);
                    foreach (var k in references)
                    {
                        var entry = k.Value;
                        ReleaseCollectedNodes(entry);
                        if (entry.Count == 0)
                        {
                            keysToRemove.Add(k.Key);
                        }
                    }

                    foreach (var keyToRemove in keysToRemove)
                    {
                        references.Remove(keyToRemove);
                    }

                    Monitor.PulseAll(s_Lock);
                }
            }
            catch (Exception)
            {
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static void Clear()
        {
            lock (s_Lock)
            {
                references.Clear();
            }
        }

        static void ReleaseCollectedNodes(LinkedList<WeakReference> list)
        {
            if (list == null)
            {
                return;
            }

            if (list.Count > 0)
            {
                var node = list.First;
                while (node != null)
                {
                    var reference = node.Value;
                    var nodeIsDead = false;
                    if (reference == null)
                    {
                        nodeIsDead = true;
                    }
                    else if (reference.Target == null)
                    {
                        nodeIsDead = true;
                    }

                    if (nodeIsDead)
                    {
                        var tmpNode = node;
                        node = node.Next;
                        list.Remove(tmpNode);
                    }
                    else
                    {
                        node = node.Next;
                    }
                }
            }
        }
    }
}

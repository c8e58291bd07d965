/*
 * Tests the interning caches and WeakValueDictionary. StringCache and InternCache must hand back
 * the first instance stored for a value to every later caller with an equal value.
 * WeakValueDictionary must behave as if an entry is gone once its value has been
 * garbage-collected.
 */
using System;
using System.Threading;
using LorneLix.Caching;
using Xunit;

namespace LorneLix.Tests.Core
{
    public class CachingTests
    {
        [Fact]
        public void CachesHandBackOneInstancePerEqualValue()
        {
            // new string builds two separate instances with the same characters, so Assert.Same
            // can tell them apart.
            var first = new string('q', 5);
            var second = new string('q', 5);
            Assert.Same(first, StringCache.GetReference(first));
            Assert.Same(first, StringCache.GetReference(second));

            var version = new Version(1, 2, 3);
            Assert.Same(version, InternCache<Version>.GetReference(version));
            Assert.Same(version, InternCache<Version>.GetReference(new Version(1, 2, 3)));
            Assert.Contains(version, InternCache<Version>.Values);
            // A null value is refused with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => InternCache<Version>.GetReference(null));
        }

        [Fact]
        public void WeakValueDictionaryForgetsCollectedValues()
        {
            var dictionary = new WeakValueDictionary<string, object>();
            var kept = new object();
            dictionary.Add("kept", kept);
            // Added from another thread, so that no stack slot of this one keeps the value alive.
            var adder = new Thread(() => { dictionary.Add("lost", new object()); dictionary.Add("gone", new object()); });
            adder.Start();
            adder.Join();

            // Collecting, waiting for finalizers and collecting again lets values that are only
            // weakly held be reclaimed.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            Assert.True(dictionary.TryGetValue("kept", out var value) && value == kept);
            Assert.False(dictionary.TryGetValue("lost", out _));
            // The key still has a live value, so that value is returned instead of a new object.
            Assert.Same(kept, dictionary.GetValueOrCreate("kept", () => new object()));
            // A key whose value was collected counts as absent, so Add takes it again.
            dictionary.Add("gone", kept);
            Assert.True(dictionary.TryGetValue("gone", out value) && value == kept);
            // Keeps kept reachable up to here, so the collections above cannot reclaim it.
            GC.KeepAlive(kept);
        }
    }
}

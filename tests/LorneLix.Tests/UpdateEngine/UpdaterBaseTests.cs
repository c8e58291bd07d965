/*
 * Tests UpdaterBase's message and error store with TestUpdater. Messages raised before anyone
 * subscribes are stored and replayed in order when an interface subscribes, followed by live
 * messages. Errors are kept even when a subscriber throws, and that subscriber is removed. A
 * disposed updater neither raises nor stores messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using lornelix.UpdateEngine;
using Xunit;

namespace LorneLix.Tests.UpdateEngine
{
    public class UpdaterBaseTests
    {
        private class RecordingInterface : UpdaterInterface
        {
            /// <summary>
            /// Records each TextMessage's text in order of arrival.
            /// </summary>
            public readonly List<string> Received = new List<string>();

            public override void iUpdater_UpdaterMessage(object sender, UpdaterMessageEventArgs e)
            {
                Received.Add(((TextMessage)e.Message).Text);
            }
        }

        [Fact]
        public void ANewSubscriberGetsTheStoredMessagesThenTheLiveOnes()
        {
            using (var updater = new TestUpdater())
            using (var tab = new RecordingInterface())
            {
                updater.Say("one");
                updater.Say("two");

                // AddSubscribtion replays the stored "one" and "two". "three" then arrives live,
                // and Messages still holds all three.
                tab.AddSubscribtion(updater);
                updater.Say("three");

                Assert.Equal(new[] { "one", "two", "three" }, tab.Received);
                Assert.Equal(3, updater.Messages.Length);
            }
        }

        [Fact]
        public void ErrorsAreKeptAndAThrowingSubscriberIsRemoved()
        {
            using (var updater = new TestUpdater())
            {
                var calls = 0;
                updater.UpdaterError += (s, e) => { calls++; throw new InvalidOperationException(); };

                updater.Fail(new TimeoutException("first"));
                updater.Fail(new TimeoutException("second"));

                // The throwing handler runs once and is removed, yet Errors keeps both errors in
                // the order they were raised.
                Assert.Equal(1, calls);
                Assert.Equal(new[] { "first", "second" }, updater.Errors.Select(e => e.Error.Message));
            }
        }

        [Fact]
        public void ADisposedUpdaterNeitherRaisesNorStores()
        {
            var updater = new TestUpdater();
            var raised = 0;
            updater.UpdaterMessage += (s, e) => raised++;
            updater.Dispose();

            // Say runs after Dispose, so neither the handler nor the store should see it.
            updater.Say("late");

            Assert.Equal(0, raised);
            Assert.Empty(updater.Messages);
        }
    }
}

/*
 * Tests UpdateEngineController with TestUpdater. Start runs the plugin's AcquireConfiguration,
 * LoadSettings and Start once, even when Start is called twice, and Stop calls Stop and then
 * disposes the plugin. A second controller starting under a name already in use is refused before
 * it touches its plugin. A handler that throws is removed after its first failure while the other
 * handlers keep running. Each test takes a GUID-based name, so instances left by other tests
 * cannot clash with it.
 */
using System;
using System.Collections.Generic;
using lornelix.UpdateEngine;
using Xunit;

namespace LorneLix.Tests.UpdateEngine
{
    public class UpdateEngineControllerTests
    {
        /// <summary>
        /// Format "N" gives 32 hex digits with no hyphens.
        /// </summary>
        private static string UniqueName() => "UpdateEngineTest" + Guid.NewGuid().ToString("N");

        [Fact]
        public void StartRunsThePluginAndStopDisposesIt()
        {
            var updater = new TestUpdater();
            var events = new List<string>();
            using (var controller = new UpdateEngineController())
            {
                // The handlers read Started when each event is raised. "Started True" and "Stopped
                // False" show that the flag is set before the Started event and cleared before the
                // Stopped event.
                controller.UpdateEngineControllerStarted += (s, e) => events.Add("Started " + controller.Started);
                controller.UpdateEngineControllerStopped += (s, e) => events.Add("Stopped " + controller.Started);

                var name = UniqueName();
                controller.Start(updater, name, null);
                // Starting the same controller again under the same name adds no plugin calls.
                controller.Start(updater, name, null);
                Assert.True(controller.Started);
                Assert.Equal(new[] { "AcquireConfiguration", "LoadSettings", "Start" }, updater.Calls);

                controller.Stop();
                Assert.False(controller.Started);
                Assert.Equal(new[] { "AcquireConfiguration", "LoadSettings", "Start", "Stop", "Dispose" }, updater.Calls);
                Assert.True(updater.IsDisposed);
            }
            Assert.Equal(new[] { "Started True", "Stopped False" }, events);
        }

        [Fact]
        public void ASecondStartUnderTheSameNameIsRefused()
        {
            var name = UniqueName();
            using (var first = new UpdateEngineController())
            using (var second = new UpdateEngineController())
            {
                first.Start(new TestUpdater(), name, null);
                var other = new TestUpdater();
                // Assert.Throws<Exception> needs exactly System.Exception, not a subclass.
                var ex = Assert.Throws<Exception>(() => second.Start(other, name, null));
                Assert.Contains("already an instance of " + name, ex.Message);
                Assert.False(second.Started);
                // An empty Calls list shows the refusal happens before any plugin method runs.
                Assert.Empty(other.Calls);
                first.Stop();
            }
        }

        /// <summary>
        /// Exposes the protected raiser so the test can fire the Started event directly.
        /// </summary>
        private class RaisingController : UpdateEngineController
        {
            public void RaiseStarted() => OnUpdateEngineControllerStarted(EventArgs.Empty);
        }

        [Fact]
        public void AThrowingHandlerIsDroppedAndTheOthersStillRun()
        {
            var failing = 0;
            var working = 0;
            using (var controller = new RaisingController())
            {
                controller.UpdateEngineControllerStarted += (s, e) => { failing++; throw new InvalidOperationException(); };
                controller.UpdateEngineControllerStarted += (s, e) => working++;

                // First raise: failing=1, working=1, and the thrower is dropped. Second raise:
                // only working runs, making 2.
                controller.RaiseStarted();
                controller.RaiseStarted();
            }
            Assert.Equal(1, failing);
            Assert.Equal(2, working);
        }
    }
}

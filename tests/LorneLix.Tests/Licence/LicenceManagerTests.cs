using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using LorneLix.Licence;
using LorneLix.Licence.Persistance;
using StandIn.Services;
using Xunit;

namespace LorneLix.Tests.Licence
{
    public class LicenceManagerTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own folder; xUnit builds a new instance per test, so the constructor
        /// creates the folder and Dispose deletes it recursively.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "LicenceTest" + Guid.NewGuid().ToString("N"));
        private readonly ProgramInfo program = new ProgramInfo { Name = "LicenceTest", Version = "1.0" };

        public LicenceManagerTests()
        {
            Directory.CreateDirectory(directory);
            StandInServices.EnsureStarted();
        }

        public void Dispose() => Directory.Delete(directory, true);

        /// <summary>
        /// Only the user name is set; Licence and Machine are whatever LicenceInformation creates
        /// by default, which later code assigns into directly.
        /// </summary>
        private static LicenceInformation Chosen() => new LicenceInformation { grID = new GridInfo { UserName = "someone" } };

        [Fact]
        public void StartupWithoutALocalLicenceAsksTheInputProviderAndTheServicesRefusalReachesIt()
        {
            var provider = new FilePersistanceProvider(directory, program.Name);
            using (var manager = new LicenceManager(program, provider, new NullInputProvider()))
            {
                // The null provider chooses nothing, so startup fails and the manager is not left
                // started.
                Assert.False(manager.Startup());
                Assert.False(manager.IsStarted);
            }

            // One queued answer: the first request, caused by the missing file, gets Chosen; that
            // choice is refused by the service, and the second request finds the queue empty and
            // gets null.
            var input = new RecordingInputProvider(Chosen());
            using (var manager = new LicenceManager(program, provider, input))
            {
                Assert.False(manager.Startup());
            }
            // Both reasons in order: the missing-file message with the program name appended, then
            // the service's refusal text.
            Assert.Equal(new[] { LicenceException.error_str_NoLicenceFile + program.Name, LicenceService.Refusal }, input.Reasons);
            // A refused activation must not leave anything saved.
            Assert.False(provider.HasData);
        }

        [Fact]
        public void ARefusedCheckInRaisesLicenceFailure()
        {
            var provider = new FilePersistanceProvider(directory, program.Name);
            using (var manager = new LicenceManager(program, provider, new NullInputProvider()))
            using (var failed = new ManualResetEventSlim())
            {
                manager.LicenceFailure += (s, e) => failed.Set();
                // Begins behind the licence check: the state a started manager holds (a session), no licence.
                const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
                // These private properties and the StartMonitor method are reached by reflection,
                // since only a full startup would otherwise set them.
                typeof(LicenceManager).GetProperty("licenceInformation", Private).SetValue(manager, Chosen());
                typeof(LicenceManager).GetProperty("webSessionID", Private).SetValue(manager, 1L);
                typeof(LicenceManager).GetMethod("StartMonitor", Private).Invoke(manager, null);

                // The refused check-in has to raise LicenceFailure within 30 seconds and leave the
                // manager stopped.
                Assert.True(failed.Wait(TimeSpan.FromSeconds(30)));
                Assert.False(manager.IsStarted);
            }
        }

        [Fact]
        public void TheLocalLicenceFileRoundTripsAndADamagedOneIsNotAccepted()
        {
            var provider = new FilePersistanceProvider(directory, program.Name);
            var file = Path.Combine(directory, program.Name + ".grlic");
            var licence = Chosen();
            licence.Licence.Id = 42;

            provider.Save(LicenceInformation.Serialize(licence));
            Assert.True(provider.HasData);
            // The saved file must not show the user name in plain text.
            Assert.DoesNotContain("someone", File.ReadAllText(file));
            var loaded = LicenceInformation.Deserialize(provider.Load());
            Assert.Equal(("someone", 42L), (loaded.grID.UserName, loaded.Licence.Id));
            provider.Delete();
            Assert.False(provider.HasData);

            // Plain text in the licence file must make AssertHasValidLocalLicence throw
            // LicenceException rather than accept it.
            File.WriteAllText(file, "not a licence");
            using (var manager = new LicenceManager(program, provider, new NullInputProvider()))
            {
                Assert.Throws<LicenceException>(() => manager.AssertHasValidLocalLicence());
            }
        }

        /// <summary>
        /// Records each reason it is asked with and hands out the queued answers in order, then
        /// null once they run out.
        /// </summary>
        private class RecordingInputProvider : IInputProvider
        {
            private readonly Queue<LicenceInformation> answers;

            public RecordingInputProvider(params LicenceInformation[] answers) => this.answers = new Queue<LicenceInformation>(answers);

            public List<string> Reasons { get; } = new List<string>();

            public LicenceInformation SelectLicence(ILicenceActivator activator, string reason)
            {
                Reasons.Add(reason);
                return answers.Count > 0 ? answers.Dequeue() : null;
            }

            /// <summary>
            /// The async form just wraps the synchronous answer in a completed task, so both paths
            /// record the same way.
            /// </summary>
            public Task<LicenceInformation> SelectLicenceAsync(ILicenceActivator activator, string reason, CancellationToken cancellationToken)
                => Task.FromResult(SelectLicence(activator, reason));
        }
    }
}

/*
 * Provides an UpdaterBase plugin for the controller and base-class tests. It appends the name of
 * each lifecycle override to Calls in call order, so tests can compare the sequence with an
 * expected array. Say and Fail raise message and error events through the base class's protected
 * raisers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using lornelix.UpdateEngine;

namespace LorneLix.Tests.UpdateEngine
{
    /// <summary>
    /// A plugin for the controller tests that records what the controller asks of it.
    /// </summary>
    public class TestUpdater : UpdaterBase
    {
        /// <summary>
        /// Holds one entry per call, in order; a repeated call adds its name again.
        /// </summary>
        public readonly List<string> Calls = new List<string>();

        public override string Name => "Test";
        public override string SortKey => "1";
        public override void AcquireConfiguration(IWin32Window win32Window) => Calls.Add("AcquireConfiguration");
        public override void LoadSettings() => Calls.Add("LoadSettings");
        public override void Start() => Calls.Add("Start");
        public override void Stop() => Calls.Add("Stop");
        public override UpdaterInterface Interface => null;
        public override Type InterfaceType => typeof(UpdaterInterface);

        /// <summary>
        /// Dispose is recorded before the base cleanup runs, so it follows Stop in the controller
        /// test's expected sequence.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            Calls.Add("Dispose");
            base.DisposeManagedResources();
        }

        /// <summary>
        /// Wraps the text in a TextMessage, which RecordingInterface casts back to read the text.
        /// </summary>
        public void Say(string text) => RaiseUpdaterMessage(new UpdaterMessageEventArgs(new TextMessage(this, text)));

        public void Fail(Exception ex) => RaiseUpdaterError(new UpdaterErrorEventArgs(ex));
    }

    [Serializable]
    public class TextMessage : UpdaterMessage
    {
        public TextMessage(object sender, string text) : base(sender) { Text = text; }
        public string Text { get; }
    }
}

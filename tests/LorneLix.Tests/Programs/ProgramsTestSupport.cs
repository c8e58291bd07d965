using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace LorneLix.Tests.Programs
{
    /// <summary>
    /// The programs share process-wide state (HttpEngine, DataAccessManager, the licence runner, Remoting, Serilog's
    /// logger), so their tests run one at a time.
    /// </summary>
    [CollectionDefinition("Programs", DisableParallelization = true)]
    public class ProgramsCollection
    {
    }

    internal static class Ui
    {
        private const BindingFlags Members = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>
        /// Runs a test's forms on a thread of their own, so that what they leave behind (a quit message posted by
        /// Application.Exit) ends with it.
        /// </summary>
        public static void OnOwnThread(Action test)
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try { test(); }
                catch (Exception ex) { failure = ex; }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromMinutes(2)), "The test's forms did not finish.");
            if (failure != null)
            {
                throw new Exception("The test failed on its UI thread", failure);
            }
        }

        /// <summary>
        /// Runs a call on this thread while a WinForms timer, ticking inside the modal loops it opens, plays the steps
        /// in order on the newest open modal dialog: a step returns false to be played again at the next tick, true
        /// when it is done (a step that opens a dialog is done, and the next step plays on that dialog). Returns each
        /// dialog seen as "caption: message" (the message of a message box).
        /// </summary>
        public static List<string> Answer(Action call, params Func<Form, bool>[] steps)
        {
            var seen = new List<Form>();
            var shown = new List<string>();
            var next = 0;
            var deadline = DateTime.UtcNow.AddSeconds(60);
            Exception failure = null;
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && f.DialogResult == DialogResult.None);
                    if (form == null)
                    {
                        return;
                    }
                    if (!seen.Contains(form))
                    {
                        seen.Add(form);
                        shown.Add(form.Text + ": " + Get<string>(form, "msgbox_text"));
                    }
                    try
                    {
                        if (failure != null || next == steps.Length || DateTime.UtcNow > deadline)
                        {
                            form.DialogResult = DialogResult.Abort;
                        }
                        else if (!steps[next++](form))
                        {
                            next--;
                        }
                    }
                    catch (Exception ex)
                    {
                        failure = failure ?? ex;
                    }
                };
                timer.Start();
                call();
            }
            if (failure != null)
            {
                throw new Exception("A dialog step failed", failure);
            }
            Assert.Equal(steps.Length, next);
            return shown;
        }

        /// <summary>
        /// Answers the next message box.
        /// </summary>
        public static Func<Form, bool> Press(DialogResult result) => form =>
        {
            if (form.GetType().Name != "MessageBoxForm") return false;
            form.DialogResult = result;
            return true;
        };

        public static T Find<T>(Control parent, string name) where T : Control => parent.Controls.Find(name, true).OfType<T>().FirstOrDefault();

        /// <summary>
        /// Clicks once the timer's tick has ended: Mono ticks no timer again inside its own tick, so a dialog that the
        /// click opens must get its own loop.
        /// </summary>
        public static bool Click(Control parent, string button)
        {
            var target = Find<Button>(parent, button);
            parent.BeginInvoke((Action)target.PerformClick);
            return true;
        }

        public static T Get<T>(object target, string name)
        {
            var type = target as Type ?? target.GetType();
            for (; type != null; type = type.BaseType)
            {
                var field = type.GetField(name, Members);
                if (field != null) return (T)field.GetValue(target is Type ? null : target);
                var property = type.GetProperty(name, Members);
                if (property != null) return (T)property.GetValue(target is Type ? null : target);
            }
            return default(T);
        }

        public static void Set(object target, string name, object value)
        {
            var type = target as Type ?? target.GetType();
            var instance = target is Type ? null : target;
            var field = type.GetField(name, Members);
            if (field != null) field.SetValue(instance, value);
            else type.GetProperty(name, Members).SetValue(instance, value);
        }

        public static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, Members).Invoke(target, args);
    }
}

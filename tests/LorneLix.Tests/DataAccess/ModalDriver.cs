using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace LorneLix.Tests.DataAccess
{
    /// <summary>
    /// Runs a handler that opens modal dialogs on this thread: a WinForms timer ticks inside each
    /// dialog's own message loop and plays the next step on the topmost modal form.
    /// </summary>
    public static class ModalDriver
    {
        public static void Run(Action call, params Action<Form>[] steps)
        {
            var pending = new Queue<Action<Form>>(steps);
            var deadline = DateTime.UtcNow.AddSeconds(60);
            var busy = false;
            Exception failure = null;
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal && f.DialogResult == DialogResult.None);
                    if (form == null || busy)
                        return;
                    if (failure != null || pending.Count == 0 || DateTime.UtcNow > deadline)
                    {
                        form.DialogResult = DialogResult.Abort;
                        return;
                    }
                    // Posted, so that a step that opens another dialog runs outside this tick and
                    // the timer goes on ticking inside that dialog.
                    var step = pending.Dequeue();
                    busy = true;
                    form.BeginInvoke(new MethodInvoker(() =>
                    {
                        busy = false;
                        try
                        {
                            step(form);
                        }
                        catch (Exception ex)
                        {
                            failure = failure ?? ex;
                        }
                    }));
                };
                timer.Start();
                call();
                timer.Stop();
            }
            if (failure != null)
                throw new Exception("A dialog step failed", failure);
            Assert.Empty(pending);
        }

        /// <summary>
        /// Answers a message box, after checking that its text holds the expected part.
        /// </summary>
        public static Action<Form> Answer(DialogResult result, string textPart = "")
        {
            return form =>
            {
                Assert.Contains(textPart, MessageText(form));
                form.DialogResult = result;
            };
        }

        public static string MessageText(Form form) =>
            (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        /// <summary>
        /// Types a path into a file dialog and presses its Open or Save button.
        /// </summary>
        public static Action<Form> ChooseFile(string path)
        {
            return form =>
            {
                var dialog = typeof(CommonDialog).GetNestedType("DialogForm", BindingFlags.NonPublic)
                    .GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                ((ComboBox)Field(dialog, "fileNameComboBox")).Text = path;
                ((Button)Field(dialog, "openSaveButton")).PerformClick();
            };
        }

        public static object Field(object target, string name)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                    return field.GetValue(target);
            }
            throw new MissingFieldException(name);
        }

        public static T Control<T>(object owner, string name) => (T)Field(owner, name);

        /// <summary>
        /// Calls a private event handler of a form or control, as its button or list would.
        /// </summary>
        public static void Handle(object owner, string handler) =>
            owner.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { owner, EventArgs.Empty });
    }
}

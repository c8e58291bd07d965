/*
 * Answers every request for user input without showing anything, logging the message and returning
 * DialogResult.None.
 */
using System.Windows.Forms;
using lornelix.Diagnostics;

namespace lornelix.Data.DatabaseAccess
{
    public class NullUserInterface : IUserInterface
    {
        /// <summary>
        /// The class holds no state, so one shared instance serves every caller.
        /// </summary>
        public static NullUserInterface Instance = new NullUserInterface();

        public DialogResult Show(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            GLog.Info("User input requested but null interface set so negative response sent. ({0})", message);
            // None matches no button, so a check for OK or Yes fails.
            return DialogResult.None;
        }

        public DialogResult Show(IWin32Window owner, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            GLog.Info("User input requested but null interface set so negative response sent. ({0})", message);
            return DialogResult.None;
        }
    }
}

/*
 * Adapts IUserInterface to Windows Forms message boxes, logging each message as information before
 * showing it.
 */
using System.Windows.Forms;
using lornelix.Diagnostics;

namespace lornelix.Data.DatabaseAccess
{
    public class MessageBoxUserInterface : IUserInterface
    {
        IWin32Window _owner;

        public MessageBoxUserInterface(IWin32Window owner)
        {
            Owner = owner;
        }

        public IWin32Window Owner
        {
            get
            {
                return _owner;
            }
            set
            {
                _owner = value;
            }
        }

        /// <summary>
        /// Uses the stored Owner, which may be null; the other overload ignores Owner and places
        /// the box over the window passed in.
        /// </summary>
        public DialogResult Show(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            GLog.Info(message);
            return MessageBox.Show(Owner, message, caption, buttons, icon);
        }

        public DialogResult Show(IWin32Window owner, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            GLog.Info(message);
            return MessageBox.Show(owner, message, caption, buttons, icon);
        }
    }
}

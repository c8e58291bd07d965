using System.Windows.Forms;

namespace LorneLix.Data.DatabaseAccess
{
    /// <summary>
    /// Where a database type asks the user to confirm an install or upgrade and reports results.
    /// </summary>
    public interface IUserInterface
    {
        DialogResult Show(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);

        DialogResult Show(IWin32Window owner, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
    }
}

/*
 * Stands in for a user interface when no one can answer. Every prompt is logged with its message
 * and answered with DialogResult.None.
 */
using Serilog;
using Serilog.Context;

using System.Windows.Forms;

namespace LorneLix.Data.DatabaseAccess
{
    public class NullUserInterface : IUserInterface
    {
        private static readonly ILogger _logger = Log.ForContext<NullUserInterface>();

        public static NullUserInterface Instance = new NullUserInterface();

        public DialogResult Show(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            _logger.Information("User input requested but null interface set so negative response sent. ({Message})", message);
            // None equals neither OK nor Yes, so a caller checking for either of those treats the
            // prompt as declined.
            return DialogResult.None;
        }

        public DialogResult Show(IWin32Window owner, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            _logger.Information("User input requested but null interface set so negative response sent. ({Message})", message);
            return DialogResult.None;
        }
    }
}

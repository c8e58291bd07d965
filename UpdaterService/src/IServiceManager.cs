/*
 * Window that owns the service's dialogs and can restart its worker thread.
 */
namespace lornelix.Services.UpdateEngine
{
    public interface IServiceManager : System.Windows.Forms.IWin32Window
    {
        void RestartserviceThread();
    }
}

/*
 * Declares the delegate signatures for updater error and message events.
 */
namespace lornelix.UpdateEngine
{
    public delegate void UpdaterErrorEventHandler(object sender, UpdaterErrorEventArgs e);

    public delegate void UpdaterMessageEventHandler(object sender, UpdaterMessageEventArgs e);

}

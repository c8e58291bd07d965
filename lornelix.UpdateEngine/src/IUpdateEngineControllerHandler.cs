/*
 * Declares callbacks shaped like event handlers, which tell a listener when the update engine
 * controller starts or stops.
 */
using System;

namespace lornelix.UpdateEngine
{
    public interface IUpdateEngineControllerHandler
    {
        void updateEngine_UpdateEngineControllerStarted(object sender, EventArgs e);

        void updateEngine_UpdateEngineControllerStopped(object sender, EventArgs e);
    }
}

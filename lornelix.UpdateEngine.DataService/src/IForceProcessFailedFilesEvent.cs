/*
 * Handler signatures for forcing or ignoring processing of failed files.
 */
using System;

namespace lornelix.UpdateEngine.DataService;

internal delegate void ForceProcessFailedFilesEvent(object sender, EventArgs e);
internal delegate void IgnoreProcessFailedFilesEvent(object sender, EventArgs e);

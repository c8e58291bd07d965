/*
 * Declares two callbacks: format-and-args logging, and returning named long values.
 */
namespace lornelix.Diagnostics {
    public delegate void LogResultsCallback(string format, params object[] args);
    public delegate System.Collections.Generic.Dictionary<string, long> CustomReadingCallback();
}

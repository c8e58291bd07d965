/*
 * Stores key/value pairs, logging each through Serilog as it is set, and renders them into a
 * banner for the top of a log file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;

namespace lornelix.UpdateEngine.DataService
{
    public class ApplicationSessionLogger
    {
        readonly Dictionary<string, string> LogFileHeaders = new Dictionary<string, string>();

        public void AddLogFileHeader(string key, string value)
        {
            // A repeated key overwrites its value, so the banner shows only the latest one, but
            // every call still writes a log entry.
            if (LogFileHeaders.ContainsKey(key))
                LogFileHeaders[key] = value;
            else
                LogFileHeaders.Add(key, value);
            Log.Information("{Key}: {Value}", key, value);
        }

        public string GetFileHeader()
        {
            try
            {
                // Banner lines: a star rule, the product name, the current time, one "Key: Value"
                // per pair, then a closing star rule.
                var messages = new List<string>{
                    "************************************" ,
                    "LOG FILE FOR " + System.Windows.Forms.Application.ProductName,
                    DateTimeOffset.Now.ToString()
                }

                    .Concat(LogFileHeaders.Select(l => l.Key + ": " + l.Value))

                    .Concat(new[] { "************************************" });

                return string.Join(Environment.NewLine, messages);
            }
            catch (Exception)
            {
                // Any failure while building the banner yields an empty header instead of
                // throwing.
                return string.Empty;
            }
        }
    }
}

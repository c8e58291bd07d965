using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LorneLix.Data.DatabaseAccess.Interfaces.Common.DatabasePasswordChallenge
{
    /// <summary>
    /// Edits a connection string that may be partial or belong to any provider: its "key=value"
    /// pairs keep their order and spelling, and Build writes each back as "key=value;".
    /// </summary>
    public class PartialSqlConnectionBuilder
    {
        private static readonly string[] PasswordKeys = { "Password", "Pwd" };

        private readonly List<KeyValuePair<string, string>> _pairs = new List<KeyValuePair<string, string>>();

        public PartialSqlConnectionBuilder(string connectionString)
        {
            foreach (var part in (connectionString ?? string.Empty).Split(';'))
            {
                var equals = part.IndexOf('=');
                if (equals > 0)
                    _pairs.Add(new KeyValuePair<string, string>(part.Substring(0, equals).Trim(), part.Substring(equals + 1)));
            }
        }

        /// <summary>
        /// The value under Password (or Pwd); null when there is none. Setting it replaces that
        /// value, or adds a Password pair.
        /// </summary>
        public string Password
        {
            get
            {
                var index = IndexOf(PasswordKeys);
                return index < 0 ? null : _pairs[index].Value;
            }
            set
            {
                var index = IndexOf(PasswordKeys);
                if (index < 0)
                    _pairs.Add(new KeyValuePair<string, string>("Password", value));
                else
                    _pairs[index] = new KeyValuePair<string, string>(_pairs[index].Key, value);
            }
        }

        /// <summary>
        /// Removes the pairs under the key (any case).
        /// </summary>
        public PartialSqlConnectionBuilder Without(string key)
        {
            _pairs.RemoveAll(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase));
            return this;
        }

        public string Build()
        {
            var builder = new StringBuilder();
            foreach (var pair in _pairs)
                builder.AppendFormat("{0}={1};", pair.Key, pair.Value);
            return builder.ToString();
        }

        private int IndexOf(string[] keys)
        {
            return _pairs.FindIndex(p => keys.Any(k => string.Equals(p.Key, k, StringComparison.OrdinalIgnoreCase)));
        }
    }
}

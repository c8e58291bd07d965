/*
 * Models one named connection string with a default flag, a validation status with its error text,
 * and failover timing, and raises change events when its ID, text or status is assigned. Equality
 * covers the text, the ID and the default flag, which is what list lookups for duplicates rely on.
 * GetSafeConnectionString masks the password so the string can be displayed or logged.
 */
using System;
using System.Text.RegularExpressions;

namespace lornelix.Data.DatabaseAccess
{
    public class DatabaseTypeConnString
    {
        /// <summary>
        /// The error message.
        /// </summary>
        public string ErrorMessage = string.Empty;

        public delegate void StatusChangedHandler(object sender, System.EventArgs e);

        public delegate void ConnStringChangedHandler(object sender, System.EventArgs e);

        public delegate void IDChangedHandler(object sender, System.EventArgs e);

        string _ID;

        string _ConnectionString = string.Empty;

        DatabaseTypeConnStringStatus _Status = DatabaseTypeConnStringStatus.NotValidated;

        /// <summary>
        /// Matches the password key in any letter case, whether the value ends with a
        /// semicolon or ends the string.
        /// </summary>
        readonly static Regex passwordRegex = new Regex(
            @"[pP][aA][sS][sS][wW][oO][rR][dD]=[^;]+(;?)", RegexOptions.Compiled
        );

        public DatabaseTypeConnString(string id, string connString)
            : this(id, connString, false)
        { }

        public DatabaseTypeConnString(string id, string connString, bool defaultConnString)
        {
            // These assignments go through the property setters, but no handlers can be attached
            // yet, so no change events fire during construction.
            ID = id;
            ConnectionString = connString;
            DefaultConnectionString = defaultConnString;
            ActivatedDateTime = DateTime.MinValue;
            FailoverDelay = TimeSpan.Zero;
            LastFailureDateTime = DateTime.MinValue;
        }

        public string ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
                if (IDChanged != null) IDChanged(this, new System.EventArgs());
            }
        }

        public string ConnectionString
        {
            get
            {
                return _ConnectionString;
            }
            set
            {
                _ConnectionString = value;
                if (ConnStringChanged != null) ConnStringChanged(this, new System.EventArgs());
            }
        }

        public bool DefaultConnectionString { get; private set; }

        /// <summary>
        /// Gets the time stamp of when the connection string was last activated.
        /// </summary>
        public DateTime ActivatedDateTime { get; set; }

        public DateTime LastFailureDateTime { get; set; }

        public TimeSpan FailoverDelay { get; set; }

        public DateTime NextFailoverDateTime
        {
            // Last failure plus the delay: a failure at 10:00 with a 5-minute delay gives 10:05.
            // With the constructor defaults the result is DateTime.MinValue.
            get { return LastFailureDateTime + FailoverDelay; }
        }

        public event StatusChangedHandler StatusChanged;
        public event ConnStringChangedHandler ConnStringChanged;
        public event IDChangedHandler IDChanged;

        public DatabaseTypeConnStringStatus Status
        {
            get
            {
                return _Status;
            }
            set
            {
                // Leaving the Error state wipes the stale message, and StatusChanged fires only
                // after the new value is stored.
                if (value != DatabaseTypeConnStringStatus.Error) ErrorMessage = string.Empty;
                _Status = value;
                if (StatusChanged != null) StatusChanged(this, new System.EventArgs());
            }
        }

        #region Compairson Methods

        public override bool Equals(object obj)
        {
            if (obj is DatabaseTypeConnString)
            {
                // All three fields must match, so two entries with the same text but different IDs
                // are not equal.
                if ((this.ConnectionString.Equals(((DatabaseTypeConnString)obj).ConnectionString)) && (this.ID.Equals(((DatabaseTypeConnString)obj).ID)) && (this.DefaultConnectionString.Equals(((DatabaseTypeConnString)obj).DefaultConnectionString)))
                    return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Hashing only the text stays consistent with Equals, because equal objects always
            // share the same text.
            return ConnectionString.GetHashCode();
        }

        public override string ToString()
        {
            return this.ID;
        }
        #endregion

        public string GetSafeConnectionString()
        {
            // The capture keeps the trailing semicolon, so "Server=s;password=abc;Db=d" becomes
            // "Server=s;Password=****;Db=d". The key is written in this fixed case whatever case
            // it had.
            return passwordRegex.Replace(ConnectionString, "Password=****$1");
        }

        /// <summary>
        /// Non-shallow copy of DatabaseTypeConnString.
        /// </summary>
        public DatabaseTypeConnString Copy()
        {
            // ErrorMessage is assigned after Status so the Status setter cannot clear it. The
            // activation time, failure time and failover delay are not carried over and start from
            // the constructor defaults.
            return new DatabaseTypeConnString(ID, ConnectionString) {
                Status = Status,
                ErrorMessage = ErrorMessage,
                DefaultConnectionString = DefaultConnectionString
            };
        }
    }
}

namespace LorneLix.Data.DatabaseAccess
{
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Identifies a connection string available for use with a <see cref="DatabaseType">database type</see>.
    /// </summary>
    public class DatabaseTypeConnString
    {
        #region Member Fields

        /// <summary>
        /// Set only through the ID property so that IDChanged is raised; the constructor goes
        /// through the property as well.
        /// </summary>
        private string _ID;
        private string _ConnectionString = string.Empty;
        private DatabaseTypeConnStringStatus _Status = DatabaseTypeConnStringStatus.NotValidated;

        /// <summary>
        /// Matches a password element with or without a trailing semicolon, case-insensitively on
        /// the key; a password written with spaces around the equals sign is left unmasked.
        /// </summary>
        private static Regex passwordRegex = new Regex("[pP][aA][sS][sS][wW][oO][rR][dD]=[^;]+;?", RegexOptions.Compiled);

        // Used to store the error message created if this connection string has an error.
        // Follow nameing convention of the Exception class.
        /// <summary>The Error message for this connection string.</summary>
        public string ErrorMessage = string.Empty;

        #endregion Member Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseTypeConnString" /> class from the specified
        /// <see cref="string">ID</see> and <see cref="string">connection string</see>.
        /// </summary>
        /// <param name="id">The <see cref="string">ID</see> of the <see cref="DatabaseTypeConnString" />.</param>
        /// <param name="connString">The <see cref="string">connection string</see> used by the <see cref="DatabaseType" />.</param>
        /// <param name="defaultConnString">Is this the default connection string for this DatabaseType.</param>
        public DatabaseTypeConnString(string id, string connString, bool defaultConnString)
        {
            // Assigning through the properties raises IDChanged and ConnStringChanged, but during
            // construction no handlers can be attached yet, so nothing fires.
            ID = id;
            ConnectionString = connString;
            DefaultConnectionString = defaultConnString;
            // DateTime.MinValue means "never activated" and "never failed"; with a zero delay the
            // next failover time is also DateTime.MinValue, so it is already due.
            ActivatedDateTime = DateTime.MinValue;
            FailoverDelay = TimeSpan.Zero;
            LastFailureDateTime = DateTime.MinValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseTypeConnString" /> class from the specified
        /// <see cref="string">ID</see> and <see cref="string">connection string</see>.
        /// </summary>
        /// <param name="id">The <see cref="string">ID</see> of the <see cref="DatabaseTypeConnString" />.</param>
        /// <param name="connString">The <see cref="string">connection string</see> used by the <see cref="DatabaseType" />.</param>
        public DatabaseTypeConnString(string id, string connString)
            : this(id, connString, false)
        {
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Occurs when the status of the Database Type Connection String has changed.
        /// </summary>
        public event StatusChangedHandler StatusChanged;

        /// <summary>
        /// Used to handle the <see cref="E:StatusChanged" /> event.
        /// </summary>
        public delegate void StatusChangedHandler(object sender, System.EventArgs e);

        /// <summary>
        /// Occurs when the connection has changed for this database type.
        /// </summary>
        public event ConnStringChangedHandler ConnStringChanged;

        /// <summary>
        /// Used to handle the <see cref="E:ConnStringChanged" /> event.
        /// </summary>
        public delegate void ConnStringChangedHandler(object sender, System.EventArgs e);

        /// <summary>
        /// Occurs when the ID of the ConnectionString is changed.
        /// </summary>
        public event IDChangedHandler IDChanged;

        /// <summary>
        /// Used to handle the <see cref="E:IDChanged" /> event.
        /// </summary>
        public delegate void IDChangedHandler(object sender, System.EventArgs e);

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets or sets the ID of this connection string.
        /// </summary>
        /// <value>The ID of the connection string.</value>
        public string ID
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
                // fire the IDChanged event
                if (this.IDChanged != null)
                {
                    this.IDChanged(this, new System.EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets or sets the connection string for this database type.
        /// </summary>
        /// <value>The connection string.</value>
        public string ConnectionString
        {
            get
            {
                return _ConnectionString;
            }
            set
            {
                _ConnectionString = value;
                // fire the ConnStringChanged event
                if (this.ConnStringChanged != null)
                {
                    this.ConnStringChanged(this, new System.EventArgs());
                }
            }
        }

        /// <summary>
        /// Returns true if this is the default connection string.
        /// </summary>
        public bool DefaultConnectionString { get; private set; }

        /// <summary>
        /// When this connection string became active.
        /// </summary>
        public DateTime ActivatedDateTime { get; set; }

        /// <summary>
        /// Gets or sets the last failure date time.
        /// </summary>
        /// <value>The last failure date time.</value>
        public DateTime LastFailureDateTime { get; set; }

        /// <summary>
        /// Gets or sets the failover delay.
        /// </summary>
        /// <value>The failover delay.</value>
        public TimeSpan FailoverDelay { get; set; }

        /// <summary>
        /// Gets the next failover date time.
        /// </summary>
        /// <value>The next failover date time.</value>
        public DateTime NextFailoverDateTime
        {
            get
            {
                // Derived value, for example a last failure at 10:00 with a 5 minute delay gives
                // 10:05. Adding to DateTime.MaxValue or a very large delay throws
                // ArgumentOutOfRangeException.
                return this.LastFailureDateTime + this.FailoverDelay;
            }
        }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public DatabaseTypeConnStringStatus Status
        {
            get
            {
                return _Status;
            }
            set
            {
                // Any status other than Error clears ErrorMessage, so set Status before
                // ErrorMessage: setting Error first and then the message keeps the message, while
                // the reverse order for a non-error status wipes it.
                if (value is DatabaseTypeConnStringStatus.Error)
                { // set when error so leave it
                }
                else
                {
                    ErrorMessage = string.Empty; // not in Error status so clear any error messages
                }
                // Unlike DataSource.Status, StatusChanged is raised even when the value is
                // unchanged.
                _Status = value;
                // fire the StatusChanged event
                if (this.StatusChanged != null)
                {
                    this.StatusChanged(this, new System.EventArgs());
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Determines whether the specified <see cref="object">object</see> is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="object">object</see> is equal to this instance;
        /// otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (!(obj is DatabaseTypeConnString))
                return false;
            // Equality uses connection string, ID and the default flag, all compared ordinally and
            // case-sensitively; a null ConnectionString or ID on this instance throws
            // NullReferenceException.
            return this.ConnectionString.Equals(((DatabaseTypeConnString)obj).ConnectionString) &&
                   this.ID.Equals(((DatabaseTypeConnString)obj).ID) &&
                   this.DefaultConnectionString.Equals(((DatabaseTypeConnString)obj).DefaultConnectionString);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="DatabaseTypeConnString">DatabaseTypeConnString</see>.
        /// </returns>
        public override int GetHashCode()
        {
            // Hashes only the connection string, which stays consistent with Equals because equal
            // objects share that string. Throws when ConnectionString is null, and the hash
            // changes if the string is edited while the object sits in a hash set or dictionary.
            return this.ConnectionString.GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="string">string</see> that represents the current object.
        /// </summary>
        /// <returns>A <see cref="string">string</see> that represents the current object.</returns>
        public override string ToString()
        {
            return ID;
        }

        /// <summary>
        /// Makes a connection string that has the password element removed and replaced with asterisks.
        /// </summary>
        /// <returns>The connection string with its password masked.</returns>
        public string GetSafeConnectionString()
        {
            // Every match is rewritten with the key spelled "Password", whatever case the original
            // key used.
            return passwordRegex.Replace(ConnectionString, "Password=****;");
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public DatabaseTypeConnString Copy()
        {
            // The two-argument constructor sets the default flag to false, so it is copied
            // afterwards. Event subscribers and the failover timestamps and delay are not copied.
            DatabaseTypeConnString copy = new DatabaseTypeConnString(this.ID, this.ConnectionString);
            // Status is copied before ErrorMessage because setting a non-error status clears the
            // message.
            copy.Status = this.Status;
            copy.ErrorMessage = this.ErrorMessage;
            copy.DefaultConnectionString = this.DefaultConnectionString;

            return copy;
        }

        #endregion Methods
    }
}

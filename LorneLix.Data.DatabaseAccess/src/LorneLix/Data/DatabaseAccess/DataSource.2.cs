/*
 * Holds one data source's identity and its database types keyed by ID, tracks which type is
 * active, and derives a status from that type's connection strings. SetDatabaseTypeAsActive
 * switches the active type, optionally runs ValidateActiveDatabaseType, moves the subscription to
 * the new type's active-connection-string change, and raises ActiveDBTypeConnStringChanged with
 * the new active string. The Status setter empties ErrorMessage on any value other than Error and
 * then raises StatusChanged, so validation assigns Status first and ErrorMessage after it.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using lornelix.Data.DatabaseAccess.EventArgs;
using Exceptions = lornelix.Data.DatabaseAccess.Exceptions;
using lornelix.Diagnostics;

namespace lornelix.Data.DatabaseAccess
{
    public class DataSource
    {
        #region Declarations

        string _ID;
        string _Name;
        string _Description;
        /// <summary>
        /// Database types keyed by their ID; a value is cast to DatabaseType when it is activated.
        /// </summary>
        HybridDictionary _DatabaseTypes;
        /// <summary>
        /// Null until SetDatabaseTypeAsActive succeeds; while it is null, validation reports Error.
        /// </summary>
        DatabaseType _ActiveDatabaseType;

        /// <summary>
        /// Only meaningful while Status is Error, because the Status setter empties it for every
        /// other value.
        /// </summary>
        public string ErrorMessage = string.Empty;

        DataSourceStatus _Status = DataSourceStatus.NotValidated;

        #endregion

        #region Constructors

        public DataSource(string dataSourceID, string name, string description)
        {
            _ID = dataSourceID;
            _Name = name;
            _Description = description;
            _DatabaseTypes = new HybridDictionary();
        }

        /// <summary>
        /// Keeps the caller's dictionary reference, so types added to that dictionary later are
        /// visible here.
        /// </summary>
        public DataSource(string dataSourceID, string name, string description, HybridDictionary databaseTypes)
        {
            _ID = dataSourceID;
            _Name = name;
            _Description = description;
            _DatabaseTypes = databaseTypes;
        }

        #endregion

        #region Properties

        public string ID
        {
            get { return _ID; }
        }

        public string Name
        {
            get { return _Name; }
        }

        public string Description
        {
            get { return _Description; }
        }

        public HybridDictionary DatabaseTypes
        {
            get { return _DatabaseTypes; }
        }

        public event StatusChangedHandler StatusChanged;
        public DataSourceStatus Status
        {
            get
            {
                return _Status;
            }
            set
            {
                if (value != DataSourceStatus.Error) ErrorMessage = string.Empty;
                _Status = value;
                // Logging and notification both happen only when at least one StatusChanged
                // handler is attached.
                if (StatusChanged != null)
                {
                    GLog.SetSessionInfo( string.Join("DataSourceStatus", ID), "{0} Status is {1}", ID, value);
                    StatusChanged(this, new System.EventArgs());
                }
            }
        }

        public DatabaseType ActiveDatabaseType
        {
            get { return _ActiveDatabaseType; }
        }
        #endregion

        #region methods
        /// <summary>
        /// Set the active database type for the data source
        /// </summary>
        /// <param name="databaseTypeID">ID of the database type to activate</param>
        /// <param name="skipDataSourceValidation">True to skip validating the data source</param>
        public void SetDatabaseTypeAsActive(string databaseTypeID, bool skipDataSourceValidation)
        {
            // The old type is unsubscribed before the swap, so its connection-string changes stop
            // being forwarded. Validation runs before the new subscription, and the event at the
            // end fires with the new type's active string. An unknown ID throws
            // DatabaseTypeNotFoundException and leaves the current active type untouched.
            if (_DatabaseTypes.Contains(databaseTypeID))
            {
                if (_ActiveDatabaseType != null)
                    _ActiveDatabaseType.ActiveConnStringChanged -= new DatabaseType.ActiveConnStringChangedEventHandler(ActiveDatabaseType_ActiveConnStringChanged);
                _ActiveDatabaseType = (DatabaseType)_DatabaseTypes[databaseTypeID];
                if(!skipDataSourceValidation) this.ValidateActiveDatabaseType();

                if (_ActiveDatabaseType != null)
                    _ActiveDatabaseType.ActiveConnStringChanged += new DatabaseType.ActiveConnStringChangedEventHandler(ActiveDatabaseType_ActiveConnStringChanged);
                OnActiveDBTypeConnStringChanged(ActiveDatabaseType.ActiveConnString);
            }
            else
                throw new lornelix.Data.DatabaseAccess.Exceptions.DatabaseTypeNotFoundException(databaseTypeID, string.Format("The DatabaseType with ID: {0} could not be found in the collection.", databaseTypeID));
        }

        public void ValidateActiveDatabaseType()
        {
            if (_ActiveDatabaseType != null)
            {
                if (_ActiveDatabaseType.ConnectionStrings.Count > 0)
                {
                    bool allInvalid = false;
                    // ValidateConnections returns null when nothing failed, otherwise a list of
                    // the failures.
                    ArrayList validationStatus = _ActiveDatabaseType.ValidateConnections();  // result can either be null if none are broken or a arraylist
                    if (validationStatus != null)
                    {
                        // Error is chosen only when the failures reach the number of strings. With
                        // 3 strings and 2 failures this stays false and the code goes on to the
                        // default-only check.
                        allInvalid = (validationStatus.Count >= _ActiveDatabaseType.ConnectionStrings.Count);
                    }

                    if (allInvalid)
                    {
                        // StatusChanged handlers run inside this assignment, before the message
                        // below is written, so they still see the previous ErrorMessage.
                        this.Status = DataSourceStatus.Error;
                        this.ErrorMessage = "One or more of the connection strings for this Data Source is invalid.";
                    }
                    else
                    {
                        // A type whose strings are all flagged DefaultConnectionString counts as
                        // Incomplete, and one non-default string makes it Valid. For example,
                        // strings [default, custom] give Valid.
                        bool defaultOnly = true;
                        foreach (DatabaseTypeConnString cs in _ActiveDatabaseType.ConnectionStrings)
                        {
                            if (!cs.DefaultConnectionString)
                            {
                                defaultOnly = false;
                                break;
                            }
                        }

                        if (defaultOnly)
                        {
                            this.Status = DataSourceStatus.Incomplete;
                        }
                        else
                        {
                            this.Status = DataSourceStatus.Valid;
                        }
                    }
                }
                else
                {
                    this.Status = DataSourceStatus.Error;
                    this.ErrorMessage = "This Data Source has no connection strings.";
                }
            }
            else
            {
                this.Status = DataSourceStatus.Error;
                this.ErrorMessage = "There is no Active Database Type specified for this Data Source.";
            }
        }

        /// <summary>
        /// Forwards the active type's change to this source's own ActiveDBTypeConnStringChanged
        /// event.
        /// </summary>
        void ActiveDatabaseType_ActiveConnStringChanged(DatabaseTypeConnString e)
        {
            OnActiveDBTypeConnStringChanged(e);
        }

        public bool IsCurrentVersion()
        {
            return false;
        }

        public void Upgrade()
        {
        }
        #endregion
        #region events
        public event EventHandler<ConnectionStringEventArgs> ActiveDBTypeConnStringChanged;

        /// <summary>
        /// Wraps the raw connection string in ConnectionStringEventArgs and does nothing when there
        /// are no subscribers.
        /// </summary>
        protected virtual void OnActiveDBTypeConnStringChanged(DatabaseTypeConnString e)
        {
            if (ActiveDBTypeConnStringChanged != null)
                ActiveDBTypeConnStringChanged(this, new ConnectionStringEventArgs(e));
        }
        #endregion

        public delegate void ActiveDBTypeConnStringChangedEventHandler(DatabaseTypeConnString e);
        public delegate void StatusChangedHandler(object sender, System.EventArgs e);
    }
}

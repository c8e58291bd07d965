/*
 * Implements the SQL Server kind of database type: creating and editing connection strings through
 * a dialog loop, a connection test that checks the version and the required tables, and building
 * SqlDataAdapter and SqlCommand objects from configuration rows. Entering a connection string
 * loops until a tested, non-duplicate string reaches Valid status; if the user cancels, null is
 * returned. Scripts are split into batches on GO separators and run one batch at a time on the
 * caller's connection and transaction, with progress reported after each batch. A nested
 * registration hooks an adapter's RowUpdating event so that an update can be stopped through a
 * CancellationToken.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Threading;
using lornelix.Data.DatabaseAccess.Interfaces;
using lornelix.Diagnostics;

namespace lornelix.Data.DatabaseAccess
{
    public class MSSQLDatabase : DatabaseType
    {
        private Dictionary<IDbDataAdapter, SqlRowUpdatingEventHandler> CancellationHandlers = new Dictionary<IDbDataAdapter,SqlRowUpdatingEventHandler>();

        public MSSQLDatabase(DataAccessManagerConfig.DatabaseTypesRow rDBTypes)
            : base(rDBTypes)
        { }

        #region Methods

        /// <summary>
        /// Create a new connection string
        /// </summary>
        /// <param name="connStringsList">Existing connection strings</param>
        /// <param name="owner">Owner form of the dialogs</param>
        /// <returns>New connectionstring</returns>
        public override DatabaseTypeConnString CreateConnString(List<DatabaseTypeConnString> connStringsList, Form owner)
        {
            DatabaseTypeConnString connString;
            // Using a status form.
            using (StatusForm statusForm = new StatusForm(owner))
            {
                // The seed passed to the dialog has the default database name as its ID and no
                // connection text yet.
                connString = new DatabaseTypeConnString(DefaultDatabaseName, null);

                // Launch a new ConnStringDialog
                using (MSSQLConnStringDialog connStringDialog = new MSSQLConnStringDialog(this, connString))
                {
                    // Each pass shows the dialog again. The loop ends only when the entered
                    // string's Status is Valid, while Cancel or a No answer returns null.
                    do
                    {
                        // If user clicked on OK button
                        if (connStringDialog.ShowDialog(owner) == DialogResult.OK)
                        {
                            connString = connStringDialog.ConnectionString;
                            statusForm.Information = "Testing Connection String";
                            bool isValid;
                            // The current user interface is swapped for a message-box one during
                            // TestWithUpgrade and restored in finally, even when the test throws.
                            IUserInterface ui = UserInterface;
                            try
                            {
                                UserInterface = new MessageBoxUserInterface(null);
                                isValid = TestWithUpgrade(connString);
                            }
                            finally
                            {
                                UserInterface = ui;
                            }
                            // Answering Yes does not skip the duplicate check below; the loop
                            // condition then decides whether the dialog is shown again.
                            if (!isValid)
                            {
                                GLog.Warning( connString.ErrorMessage);
                                // Ask if user wants to try again
                                if (MessageBox.Show(string.Format(@"{0}

Do you want to enter the connection string again?", connString.ErrorMessage), "Connection String Invalid", MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1) == DialogResult.No)
                                    return null;
                            }
                            statusForm.HideStatus();

                            // See if the db connection string is unique
                            if (connStringsList.Contains(connString))
                            {
                                connString.Status = DatabaseTypeConnStringStatus.Error;
                                connString.ErrorMessage = @"The connection string is not unique.";
                                GLog.Warning( connString.ErrorMessage);
                                // Ask if user wants to try again
                                if (MessageBox.Show(@"The connection string entered is not unique. Do you want to change the connection string so it is unique?", "Connection String Invalid", MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1) == DialogResult.No)
                                    return null;
                            }
                        }
                        else
                            return null;
                    } while (connString.Status != DatabaseTypeConnStringStatus.Valid);
                }
            }
            return connString;
        }

        /// <summary>
        /// Modify an existing connection string
        /// </summary>
        /// <param name="connString">Connectionstring to modify</param>
        /// <returns>Modified connectionstring</returns>
        public override DatabaseTypeConnString ModifyConnString(List<DatabaseTypeConnString> connStringsList, DatabaseTypeConnString connString, Form owner)
        {
            // Stays null until the user confirms the dialog at least once, and every exit before
            // that returns null.
            DatabaseTypeConnString tempConnString = null;
            // Launch a new ConnStringDialog
            MSSQLConnStringDialog connStringDialog = new MSSQLConnStringDialog(this, connString);
            do
            {
                // If user clicked on OK button
                if (connStringDialog.ShowDialog() == DialogResult.OK)
                {
                    tempConnString = connStringDialog.ConnectionString;

                    // Test the connection
                    if (!TestConnectionString(tempConnString))
                    {
                        GLog.Warning( tempConnString.ErrorMessage);
                        // Ask if user wants to try again
                        if (MessageBox.Show(string.Format(@"{0}

Do you want to enter the connection string again?", tempConnString.ErrorMessage), "Connection String Invalid", MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1) == DialogResult.No)
                            return null;
                    }

                    // See if the db connection string is unique
                    if ((tempConnString.ConnectionString != connString.ConnectionString) && connStringsList.Contains(tempConnString))
                    {
                        tempConnString.Status = DatabaseTypeConnStringStatus.Error;
                        tempConnString.ErrorMessage = @"The connection string is not unique.";
                        GLog.Warning( tempConnString.ErrorMessage);
                        // Ask if user wants to try again
                        if (MessageBox.Show(@"The connection string entered is not unique. Do you want to change the connection string so it is unique?", "Connection String Invalid", MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1) == DialogResult.No)
                        {
                            owner.Enabled = true;
                            return null;
                        }
                    }

                }
                else
                    return null;
            } while (tempConnString.Status != DatabaseTypeConnStringStatus.Valid);

            return tempConnString;
        }

        /// <summary>
        /// Check if the database connection string is valid 
        /// </summary>
        /// <param name="connString">Connection string</param>
        /// <returns></returns>
        public override bool TestConnectionString(DatabaseTypeConnString connString)
        {
            // Create a new MSSQL connection but do not open it.
            using (SqlConnection connection = new SqlConnection(connString.ConnectionString))
            {
                //Attempt to connect the database
                try
                {
                    //Open the connection.
                    connection.Open();

                    // Check the version
                    bool isCorrectVersion = IsCorrectVersion(connection, null);

                    // The expected and actual versions are fetched only to build the message, for
                    // example "Database version (1.2) does not match expected version (1.3).".
                    if (!isCorrectVersion)
                    {
                        decimal expected = ExpectedDatabaseVersion();
                        decimal actual = GetDatabaseVersion(connection, null);
                        connString.Status = DatabaseTypeConnStringStatus.InvalidVersion;
                        connString.ErrorMessage = string.Format("Database version ({0}) does not match expected version ({1}).", actual, expected);
                        GLog.Warning(connString.ErrorMessage);
                        return false;
                    }

                    // Check for tables
                    List<string> missingTables = GetMissingTables(connection);
                    if (missingTables.Count > 0)
                    {
                        string message = string.Format(
@"The following required tables are not present at the location specified.

{0}", string.Join(Environment.NewLine, missingTables));
                        // Missing tables reuse the InvalidVersion status rather than Error.
                        connString.Status = DatabaseTypeConnStringStatus.InvalidVersion;
                        connString.ErrorMessage = (message);
                        GLog.Warning(connString.ErrorMessage);
                        return false;
                    }

                    //Close the connection.
                    connection.Close();
                }
                catch (Exception ex)
                {
                    // Any failure while opening, reading the version or listing the tables lands
                    // here. The using block still disposes the connection, including after the
                    // early returns above.
                    GLog.Warning(ex);
                    connString.Status = DatabaseTypeConnStringStatus.Error;
                    connString.ErrorMessage = string.Format("Connection String Invalid.\nException Message: {0}.", ex.Message);
                    return false;
                }
            }

            // A string already marked Active keeps that status, and any other string that passed
            // becomes Valid.
            if (connString.Status != DatabaseTypeConnStringStatus.Active) connString.Status = DatabaseTypeConnStringStatus.Valid;
            return true;
        }

        /// <summary>
        /// Finds any missing tables in the database.
        /// </summary>
        /// <param name="connection">The database connection.</param>
        /// <returns>A list of missing tables.</returns>
        private List<string> GetMissingTables(SqlConnection connection)
        {
            var missingTables = new List<string>();

            var existenceCheckCmd = new SqlCommand(ExistenceCheckSQL, connection);
            var adapter = new SqlDataAdapter(existenceCheckCmd);
            DataTable tableDataTable = new DataTable();
            adapter.Fill(tableDataTable);

            // Only the first column of each returned row is read, and names are compared by exact,
            // case-sensitive match. With required tables {Orders, Items} and returned rows
            // {Orders}, the result is [Items], in RequiredTables order.
            foreach (var requiredTable in RequiredTables)
            {
                bool hasTable = false;

                foreach (DataRow tableRow in tableDataTable.Rows)
                {
                    if (requiredTable == tableRow[0].ToString())
                    {
                        hasTable = true;
                        break;
                    }
                }

                if (!hasTable)
                    missingTables.Add(requiredTable);
            }

            return missingTables;
        }

        #region Database Type

        /// <summary>
        /// Get the type of the connection interface
        /// </summary>
        /// <returns>IDBConnection type</returns>
        public override Type GetConnectionType()
        {
            return typeof(SqlConnection);
        }

        /// <summary>
        /// Get a connection of the active database type
        /// </summary>
        /// <returns>IDBConnection type</returns>
        public override IDbConnection GetActiveConnection()
        {
            // An empty active connection text yields a null connection from GetConnection.
            return GetConnection(ActiveConnString.ConnectionString);
        }

        /// <summary>
        /// Get a connection object for the connection string
        /// </summary>
        /// <param name="connectionString">Connection string</param>
        /// <returns>IDBConnection type</returns>
        public override IDbConnection GetConnection(string connectionString)
        {
            // Null or empty text returns null. Otherwise a new SqlConnection that has not been
            // opened is returned, and the caller owns it.
            if (!string.IsNullOrEmpty(connectionString))
                return new SqlConnection(connectionString);

            return null;
        }

        #endregion

        #region Database Abstraction

        /// <summary>
        /// Convert a string to a db type that can be read by the specific 
        /// DataAccessManagerConfig.ParameterDefinitionsRow.TypeRow.DBType property.
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        public override System.Data.DbType GetDBType(string typeName)
        {
            // Names match exactly and case-sensitively. Anything unlisted, such as "int32" or
            // "Xml", falls back to DbType.String.
            switch (typeName)
            {
                case "AnsiString":
                    return DbType.AnsiString;
                case "AnsiStringFixedLength":
                    return DbType.AnsiStringFixedLength;
                case "Binary":
                    return DbType.Binary;
                case "Boolean":
                    return DbType.Boolean;
                case "Byte":
                    return DbType.Byte;
                case "Currency":
                    return DbType.Currency;
                case "Date":
                    return DbType.Date;
                case "DateTime":
                    return DbType.DateTime;
                case "Decimal":
                    return DbType.Decimal;
                case "Double":
                    return DbType.Double;
                case "Guid":
                    return DbType.Guid;
                case "Int16":
                    return DbType.Int16;
                case "Int32":
                    return DbType.Int32;
                case "Int64":
                    return DbType.Int64;
                case "Object":
                    return DbType.Object;
                case "SByte":
                    return DbType.SByte;
                case "Single":
                    return DbType.Single;
                case "String":
                    return DbType.String;
                case "StringFixedLength":
                    return DbType.StringFixedLength;
                case "Time":
                    return DbType.Time;
                case "UInt16":
                    return DbType.UInt16;
                case "UInt32":
                    return DbType.UInt32;
                case "UInt64":
                    return DbType.UInt64;
                case "VarNumeric":
                    return DbType.VarNumeric;
                default:
                    return DbType.String;
            }
        }

        /// <summary>
        /// Creates the specific data adapter type
        /// </summary>
        /// <param name="dataAdapterRow"></param>
        /// <returns></returns>
        public override IDbDataAdapter CreateDataAdapter(DataAccessManagerConfig.DataAdapterRow dataAdapterRow)
        {
            SqlDataAdapter da = new SqlDataAdapter();
            SqlCommand queryCommand = null;
            QueryType queryType = QueryType.None;

            // Handle the DataAdapter RowUpdated event
            da.RowUpdated += new SqlRowUpdatedEventHandler(DataAdapter_RowUpdated);

            // Ensure that we continue updating even with an error
            da.ContinueUpdateOnError = true;

            // Run through each command 
            foreach (DataAccessManagerConfig.DataCommandRow dataCommandRow in dataAdapterRow.GetDataCommandRows())
            {
                // The command is built before its query type is checked, so a bad CommandType name
                // in the row throws from CreateSqlCommand first.
                queryCommand = CreateSqlCommand(dataCommandRow);

                try
                {
                    // Enum.Parse is case-sensitive here, and a name it rejects becomes an
                    // ArgumentOutOfRangeException that carries the value.
                    queryType = (QueryType)Enum.Parse(typeof(QueryType), dataCommandRow.QueryType);
                }
                catch (ArgumentException)
                {
                    throw new ArgumentOutOfRangeException("QueryType", dataCommandRow.QueryType, "Unknown query type");
                }

                // When several rows share a query type, the last one wins. None, or any other
                // value outside the four handled types, throws.
                switch (queryType)
                {
                    case QueryType.Select:
                        da.SelectCommand = queryCommand;
                        break;
                    case QueryType.Insert:
                        da.InsertCommand = queryCommand;
                        break;
                    case QueryType.Update:
                        da.UpdateCommand = queryCommand;
                        break;
                    case QueryType.Delete:
                        da.DeleteCommand = queryCommand;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("QueryType", dataCommandRow.QueryType, "Unknown query type");
                }
            }

            return da;
        }

        /// <summary>
        /// Set Select query parameters
        /// </summary>
        /// <param name="dataAdapter"></param>
        /// <param name="parameters"></param>
        public override void SetSelectParameters(IDbDataAdapter dataAdapter, IDictionary parameters)
        {
            IDbDataParameter param = null;

            if (parameters != null)
            {
                // Set the parameters values
                foreach (DictionaryEntry de in parameters)
                {
                    // Keys may come with or without '@', so "id" and "@id" both look up "@id".
                    // Keys with no matching parameter are skipped silently, and parameters not
                    // named keep their current values.
                    string searchStr = (de.Key.ToString().StartsWith("@") ? de.Key.ToString() : "@" + de.Key.ToString());
                    if (dataAdapter.SelectCommand.Parameters.Contains(searchStr))
                    {
                        param = (IDbDataParameter)dataAdapter.SelectCommand.Parameters[searchStr];
                        param.Value = de.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Set Delete query parameters
        /// </summary>
        /// <param name="dataAdapter"></param>
        /// <param name="parameters"></param>
        public override void SetDeleteParameters(IDbDataAdapter dataAdapter, IDictionary parameters)
        {
            IDbDataParameter param = null;

            if (parameters != null)
            {
                // Set the parameters values
                foreach (DictionaryEntry de in parameters)
                {
                    // The '@' is always prepended here, so keys must be given without it: "id"
                    // matches "@id", while "@id" looks up "@@id" and is skipped.
                    if (dataAdapter.DeleteCommand.Parameters.Contains("@" + de.Key.ToString()))
                    {
                        param = (IDbDataParameter)dataAdapter.DeleteCommand.Parameters["@" + de.Key.ToString()];
                        param.Value = de.Value;
                    }
                }
            }
        }

        public override CancellationRegistration RegisterForCancellation(IDbDataAdapter dataAdapter, CancellationToken cancellationToken)
        {
            // The cast requires a SqlDataAdapter; any other adapter type throws
            // InvalidCastException.
            return new SqlDataAdapterCancellationRegistration((SqlDataAdapter)dataAdapter, cancellationToken);
        }

        /// <summary>
        /// Create one SqlCommand from a DataCommandRow
        /// </summary>
        /// <param name="dataCommandRow"></param>
        /// <returns></returns>
        private SqlCommand CreateSqlCommand(DataAccessManagerConfig.DataCommandRow dataCommandRow)
        {
            SqlCommand cmd = new SqlCommand();

            cmd.CommandText = dataCommandRow.CommandText;

            // Without a configured timeout, the SqlCommand default applies.
            if (!dataCommandRow.IsCommandTimeoutNull())
                cmd.CommandTimeout = dataCommandRow.CommandTimeout;

            // CommandType is parsed by name, such as "Text" or "StoredProcedure", and an unknown
            // name throws ArgumentException.
            cmd.CommandType = (CommandType)Enum.Parse(typeof(CommandType), dataCommandRow.CommandType);

            // Handle each parameter
            foreach (DataAccessManagerConfig.ParameterDefinitionsRow parametersRow in dataCommandRow.GetParameterDefinitionsRows())
            {
                // Parameters are added in the order of the configuration rows.
                cmd.Parameters.Add(CreateSqlParameter(parametersRow));
            }

            return cmd;
        }

        /// <summary>
        /// Create one SqlParameter from a ParameterDefinitionsRow
        /// </summary>
        /// <param name="parametersRow"></param>
        /// <returns></returns>
        private SqlParameter CreateSqlParameter(DataAccessManagerConfig.ParameterDefinitionsRow parametersRow)
        {
            SqlParameter param = new SqlParameter();

            param.ParameterName = parametersRow.ParameterName;

            // SourceColumn ties the parameter to a DataTable column when the adapter updates rows.
            if(!parametersRow.IsSourceColumnNameNull())
                param.SourceColumn = parametersRow.SourceColumnName;

            // Without a configured type, the parameter keeps the type SqlParameter infers from its
            // value.
            if(!parametersRow.IsTypeNull())
                param.DbType = GetDBType(parametersRow.Type);

            return param;
        }

        /// <summary>
        /// Creates a database command.
        /// </summary>
        /// <param name="sql">The SQL to execute.</param>
        /// <param name="connection">The database connection to execute on.</param>
        /// <param name="transaction">The database transaction to execute in.</param>
        /// <returns>The database command to execute.</returns>
        public override System.Data.Common.DbCommand CreateDbCommand(string sql, IDbConnection connection, IDbTransaction transaction)
        {
            // Both casts require SQL Server objects, and a null transaction passes through as no
            // transaction.
            return new SqlCommand(sql, (SqlConnection)connection, (SqlTransaction)transaction);
        }

        /// <summary>
        /// Runs scripts.
        /// </summary>
        /// <param name="script">The script to run.</param>
        /// <param name="connection">The connection to run the script in.</param>
        /// <param name="transaction">The transaction to run the script in.</param>
        /// <param name="progressCallback">The progress callback to execute.</param>
        public override void RunScript(string script, IDbConnection connection, IDbTransaction transaction, Action<double> progressCallback)
        {
            // Split up script into batches.
            var scripts = SplitScriptIntoBatches(script);

            // Batches run in order on the same connection and transaction. The first failure stops
            // the run, and batches that already ran are left to the caller's transaction handling.
            for (int i = 0; i < scripts.Length; i++)
            {
                var sql = scripts[i];
                using (var delCmd = new SqlCommand(sql, (SqlConnection)connection, (SqlTransaction)transaction))
                {
                    try
                    {
                        //This line causes the SQL command to time out after 10 minutes.
                        delCmd.CommandTimeout = 600;
                        delCmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // The failing batch text goes into the message, and the provider exception
                        // is kept as the inner exception.
                        throw new ApplicationException(string.Format("Unable to run script: {0}", sql), ex);
                    }

                    // Report progress.
                    if (progressCallback != null)
                    {
                        // Progress is i/(n-1), so four batches report 0, 1/3, 2/3 and 1. A single
                        // batch reports 1.0, and an empty script runs nothing and reports nothing.
                        double progress = scripts.Length > 1 ? (double)i / (scripts.Length - 1) : 1.0;
                        progressCallback.Invoke(progress);
                    }
                }
            }
        }

        /// <summary>
        /// Splits the SQL script into parseable batches for the batching algorithm.
        /// </summary>
        /// <param name="script">The script to split into batches.</param>
        /// <returns>An array of batch commands.</returns>
        private string[] SplitScriptIntoBatches(string script)
        {
            // Separators are removed, each piece is trimmed and blank pieces are dropped. For
            // example, "CREATE TABLE T(a int)\nGO\nINSERT T VALUES(1)\nGO" gives two batches.
            return batchingRegex
                .Split(script)
                .Select(b => b.Trim())
                .Where(b => !string.IsNullOrEmpty(b))
                .ToArray();
        }

        /// <summary>
        /// A separator is whitespace, then GO as a whole word in any case, then an optional
        /// semicolon and at most one whitespace character. A GO at the very start of the script has
        /// no whitespace before it and is not matched, and \b keeps words such as GOTO intact.
        /// </summary>
        readonly Regex batchingRegex = new Regex(@"\s+GO\b;?\s?", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        #endregion

        #region Row Updating cancellation

        public class SqlDataAdapterCancellationRegistration : DataAdapterCancellationRegistration
        {
            /// <summary>
            /// Kept so that UnregisterCancellation removes the same delegate instance that was
            /// added.
            /// </summary>
            private SqlRowUpdatingEventHandler _CancellationHandler;

            public SqlDataAdapterCancellationRegistration(SqlDataAdapter dataAdapter, CancellationToken cancellationToken)
                : base(dataAdapter, cancellationToken)
            { }

            protected override void RegisterCancellation()
            {
                // The token is checked on every RowUpdating event, so a cancellation throws
                // OperationCanceledException out of the adapter's update before the next row is
                // sent.
                _CancellationHandler = (s, e) => { CancelIfRequested(CancellationToken); };

                ((SqlDataAdapter)DataAdapter).RowUpdating += _CancellationHandler;
            }

            protected override void UnregisterCancellation()
            {
                ((SqlDataAdapter)DataAdapter).RowUpdating -= _CancellationHandler;
                // Cleared so the registration holds no handler once it is detached.
                _CancellationHandler = null;
            }

            void CancelIfRequested(CancellationToken cancellationToken)
            {
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        #endregion

        #endregion
    }
}

/*
 * Oracle implementation of the database-type operations used by the data access layer. Creating or
 * editing a connection string runs a dialog loop: the entry is tested, then checked for uniqueness
 * against the existing list. The loop repeats until the string's status is Valid, or returns null
 * when the user gives up. Testing opens a real connection, compares the database version and looks
 * for every required table. Data adapters are built from configuration rows as bound-by-name
 * Oracle commands, and scripts are split on ";;" and executed batch by batch with a progress
 * callback.
 */
using LorneLix.Data.DatabaseAccess.Interfaces;
using LorneLix.Data.DatabaseAccess.Properties;
using Oracle.ManagedDataAccess.Client;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace LorneLix.Data.DatabaseAccess
{
    public class OracleDatabase : DatabaseType
    {
        static readonly ILogger _logger = Log.ForContext<OracleDatabase>();
        /// <summary>
        /// The batch separator is a doubled semicolon, so statements ending in a single ";" stay
        /// inside one batch and reach the server as part of it.
        /// </summary>
        private Regex batchingRegex = new Regex(@";;", RegexOptions.Compiled | RegexOptions.Singleline);

        #region Constructors
        public OracleDatabase(DataAccessManagerConfig.DatabaseTypesRow rDBTypes) : base(rDBTypes)
        {
        }
        #endregion Constructors

        #region Public Methods
        /// <summary>
        /// Returns the new connection string, or null when the user cancels the dialog or declines
        /// to retry. The same dialog instance is shown on each pass, and the do-while ends only
        /// when the string's status is Valid.
        /// </summary>
        public override DatabaseTypeConnString CreateConnString(List<DatabaseTypeConnString> connStringsList, Form owner)
        {
            DatabaseTypeConnString retVal;

            // Shown while the connection is tested and hidden before any uniqueness prompt. The
            // using block disposes it on every return path.
            using (StatusForm statusForm = new StatusForm(owner))
            {
                // Starting value handed to the dialog, prefilled with the default database name.
                retVal = new DatabaseTypeConnString(DefaultDatabaseName, null);

                using (OracleConnStringDialog dialog = new OracleConnStringDialog(this, retVal))
                {
                    do
                    {
                        if (dialog.ShowDialog(owner) == DialogResult.OK)
                        {
                            retVal = dialog.ConnectionString;

                            statusForm.Information = "Testing Connection String";

                            bool success = false;

                            // Test the connection string first, but temporarily set UserInterface to a Message Box version, so 
                            // upgrade messages are displayed
                            IUserInterface originalUserInterface = UserInterface;
                            try
                            {
                                // The finally block undoes this swap even when the test throws, so
                                // the instance's normal UserInterface is always put back.
                                UserInterface = new MessageBoxUserInterface(null);
                                success = this.TestWithUpgrade(retVal);
                            }
                            finally
                            {
                                // Restore the original UserInterface
                                UserInterface = originalUserInterface;
                            }

                            if (!success)
                            {
                                _logger.Warning("Invalid Connection string: {Message}", retVal.ErrorMessage);
                                DialogResult result = MessageBox.Show(
                                    string.Format("{0}\n\nDo you want to enter the connection string again?", retVal.ErrorMessage),
                                    "Connection String Invalid",
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Error,
                                    MessageBoxDefaultButton.Button1);

                                // No ends the whole operation. Yes falls through to the uniqueness
                                // check and then back to the dialog, unless the status is Valid.
                                if (result == DialogResult.No)
                                {
                                    return null;
                                }
                            }

                            //search the connection strings for a the same string
                            statusForm.HideStatus();
                            // List.Contains uses DatabaseTypeConnString's Equals, so that type
                            // decides what counts as a duplicate.
                            if (connStringsList.Contains(retVal))
                            {
                                // Setting the status to Error keeps the do-while looping when the
                                // user answers Yes.
                                retVal.Status = DatabaseTypeConnStringStatus.Error;
                                retVal.ErrorMessage = "The connection string is not unique.";
                                _logger.Warning("The connection string is not unique.");
                                if (MessageBox.Show("The connection string entered is not unique. Do you want to change the connection string so it is unique?",
                                                         "Connection String Invalid", MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1) == DialogResult.No)
                                {
                                    return null;
                                }
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    while (retVal.Status != DatabaseTypeConnStringStatus.Valid);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Works like CreateConnString, but it starts the dialog from the existing string, calls
        /// TestConnectionString directly and leaves UserInterface unchanged. Returns null when the
        /// user cancels or declines to retry.
        /// </summary>
        public override DatabaseTypeConnString ModifyConnString(List<DatabaseTypeConnString> connStringsList, DatabaseTypeConnString connString, Form owner)
        {
            DatabaseTypeConnString retVal = null;

            using (OracleConnStringDialog dialog = new OracleConnStringDialog(this, connString))
            {
                do
                {
                    if (dialog.ShowDialog(owner) == DialogResult.OK)
                    {
                        retVal = dialog.ConnectionString;
                        // A failed test sets Status to InvalidVersion or Error, so answering Yes
                        // below leads back to the dialog.
                        if (!TestConnectionString(retVal))
                        {
                            _logger.Warning("Connection string test failed: {Message}", retVal.ErrorMessage);
                            DialogResult result = MessageBox.Show(
                                string.Format("{0}\n\nDo you want to enter the connection string again?", retVal.ErrorMessage),
                                "Connection String Invalid",
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Error,
                                MessageBoxDefaultButton.Button1);

                            if (result == DialogResult.No)
                            {
                                return null;
                            }
                        }
                        //search the connection strings for a the same string
                        //as in the original
                        if ((retVal.ConnectionString != connString.ConnectionString) && connStringsList.Contains(retVal))
                        {
                            // Only a changed string is checked for duplicates, so saving the
                            // original unchanged does not collide with its own list entry. A
                            // duplicate gets Error status, which keeps the loop running when the
                            // user answers Yes.
                            retVal.Status = DatabaseTypeConnStringStatus.Error;
                            retVal.ErrorMessage = "The connection string is not unique.";
                            _logger.Warning("The connection string is not unique.");
                            if (MessageBox.Show("The connection string entered is not unique. Do you want to change the connection string so it is unique?",
                                                     "Connection String Invalid", MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1) == DialogResult.No)
                            {
                                return null;
                            }
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                while (retVal.Status != DatabaseTypeConnStringStatus.Valid);
            }
            return retVal;
        }

        /// <summary>
        /// Reports both through the return value and by writing Status and ErrorMessage on the
        /// passed object. Only a fully successful test sets Status to Valid. The checks run in
        /// order (open, version match, required tables), and the first failure returns. Any
        /// exception from opening or from the queries is caught and recorded as Error with its
        /// message. The using block disposes the connection on every exit.
        /// </summary>
        public override bool TestConnectionString(DatabaseTypeConnString connString)
        {
            using (OracleConnection conn = new OracleConnection(connString.ConnectionString))
            {
                try
                {
                    conn.Open();

                    bool isCorrectVersion = IsCorrectVersion(conn, null);

                    if (!isCorrectVersion)
                    {
                        decimal expected = ExpectedDatabaseVersion();
                        decimal actual = GetDatabaseVersion(conn, null);

                        // A version mismatch uses InvalidVersion, which is distinct from the Error
                        // status used for exceptions.
                        connString.Status = DatabaseTypeConnStringStatus.InvalidVersion;
                        connString.ErrorMessage =
                            $"Database version ({actual}) does not match expected version ({expected}).";

                        _logger.Warning("Database version ({ActualVersion}) does not match expected version ({ExpectedVersion}).",
                            actual, expected);

                        return false;
                    }

                    List<string> missingTables = GetMissingTables(conn);

                    if (missingTables.Count > 0)
                    {
                        _logger.Warning("The following required tables are not present in {ConnectionString}: {MissingTables}",
                            connString.GetSafeConnectionString(), string.Join(Environment.NewLine, missingTables));

                        string message;
                        // Caps the user message at ten names; the log line above keeps the full
                        // list. With 14 missing, the message shows the first ten plus "(4 more
                        // tables not shown)".
                        if (missingTables.Count > 10)
                        {
                            // Don't overload the user...
                            var table10 = missingTables.Take(10).ToList();
                            table10.Add($"({missingTables.Count - table10.Count} more tables not shown)");

                            message = $"The following required tables are not present at the location specified.\n\n" +
                                $"{string.Join(Environment.NewLine, table10)}";
                        }
                        else
                        {
                            message = $"The following required tables are not present at the location specified.\n\n" +
                                $"{string.Join(Environment.NewLine, missingTables)}";
                        }


                        // Missing tables are reported with the same InvalidVersion status as a
                        // version mismatch.
                        connString.Status = DatabaseTypeConnStringStatus.InvalidVersion;
                        connString.ErrorMessage = message;

                        return false;
                    }

                    conn.Close();
                }
                catch (Exception ex)
                {
                    _logger.Warning(ex, "Unexpected error");
                    connString.Status = DatabaseTypeConnStringStatus.Error;
                    connString.ErrorMessage = $"Connection String Invalid.\nException Message: {ex.Message}.";
                    return false;
                }
            }

            // Reached only when neither check failed and no exception occurred.
            connString.Status = DatabaseTypeConnStringStatus.Valid;
            return true;
        }

        /// <summary>
        /// Runs ExistenceCheckSQL and takes the first column of each row as a table name, then
        /// returns the required tables that were not found. The comparison ignores case, so
        /// "ORDERS" from the database matches a required "Orders". Except also drops duplicate
        /// required names and keeps their original order.
        /// </summary>
        private List<string> GetMissingTables(OracleConnection conn)
        {
            var dbTables = new HashSet<string>();
            OracleCommand comm = new OracleCommand(ExistenceCheckSQL, conn);
            using (OracleDataReader rdr = comm.ExecuteReader())
            {
                while (rdr.Read())
                {
                    dbTables.Add(rdr.GetString(0));
                }
            }

            var missingTables = RequiredTables.Except(dbTables, StringComparer.OrdinalIgnoreCase).ToList();
            return missingTables;
        }

        /// <summary>
        /// Null when there is no active connection string, because GetConnection returns null for a
        /// null input.
        /// </summary>
        public override IDbConnection GetActiveConnection()
        {
            return this.GetConnection(ActiveConnString?.ConnectionString);
        }

        /// <summary>
        /// Returns a new, unopened connection that the caller must open and dispose. Null or empty
        /// input gives null rather than an exception.
        /// </summary>
        public override IDbConnection GetConnection(string connectionString)
        {
            IDbConnection retVal = null;
            if (!string.IsNullOrEmpty(connectionString))
            {
                OracleConnection connection = new OracleConnection(connectionString);
                retVal = connection;
            }

            return retVal;
        }

        public override Type GetConnectionType()
        {
            return typeof(OracleConnection);
        }

        /// <summary>
        /// Maps a DbType member name to its value with an exact, case-sensitive match. Any other
        /// text, including null or "int32", falls back to DbType.String.
        /// </summary>
        public override DbType GetDBType(string typeName)
        {
            DbType retVal;
            switch (typeName)
            {
                case "AnsiString":
                    retVal = DbType.AnsiString;
                    break;
                case "AnsiStringFixedLength":
                    retVal = DbType.AnsiStringFixedLength;
                    break;
                case "Binary":
                    retVal = DbType.Binary;
                    break;
                case "Boolean":
                    retVal = DbType.Boolean;
                    break;
                case "Byte":
                    retVal = DbType.Byte;
                    break;
                case "Currency":
                    retVal = DbType.Currency;
                    break;
                case "Date":
                    retVal = DbType.Date;
                    break;
                case "DateTime":
                    retVal = DbType.DateTime;
                    break;
                case "Decimal":
                    retVal = DbType.Decimal;
                    break;
                case "Double":
                    retVal = DbType.Double;
                    break;
                case "Guid":
                    retVal = DbType.Guid;
                    break;
                case "Int16":
                    retVal = DbType.Int16;
                    break;
                case "Int32":
                    retVal = DbType.Int32;
                    break;
                case "Int64":
                    retVal = DbType.Int64;
                    break;
                case "Object":
                    retVal = DbType.Object;
                    break;
                case "SByte":
                    retVal = DbType.SByte;
                    break;
                case "Single":
                    retVal = DbType.Single;
                    break;
                case "String":
                    retVal = DbType.String;
                    break;
                case "StringFixedLength":
                    retVal = DbType.StringFixedLength;
                    break;
                case "Time":
                    retVal = DbType.Time;
                    break;
                case "UInt16":
                    retVal = DbType.UInt16;
                    break;
                case "UInt32":
                    retVal = DbType.UInt32;
                    break;
                case "UInt64":
                    retVal = DbType.UInt64;
                    break;
                case "VarNumeric":
                    retVal = DbType.VarNumeric;
                    break;
                default:
                    retVal = DbType.String;
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Each configured command row becomes an Oracle command and is placed in the adapter slot
        /// named by its QueryType. Rows are processed in order, so if two rows share a query type,
        /// the later one replaces the earlier.
        /// </summary>
        public override DbDataAdapter CreateDataAdapter(DataAccessManagerConfig.DataAdapterRow dataAdapterRow)
        {
            OracleDataAdapter dataAdapter = new OracleDataAdapter();
            OracleCommand command = null;
            QueryType queryType = QueryType.None;
            // The handler is defined in the base class and is raised for each row the adapter
            // updates.
            dataAdapter.RowUpdated += new OracleRowUpdatedEventHandler(this.DataAdapter_RowUpdated);

            // With this set, a row that fails during Update gets an error recorded on it, and the
            // adapter moves on to the next row instead of throwing.
            dataAdapter.ContinueUpdateOnError = true;
            //Build the Configured Command Objects
            foreach (DataAccessManagerConfig.DataCommandRow dataCommandRow in dataAdapterRow.GetDataCommandRows())
            {
                command = this.CreateOracleCommand(dataCommandRow);
                try
                {
                    queryType = (QueryType)Enum.Parse(typeof(QueryType), dataCommandRow.QueryType);
                }
                catch (ArgumentException)
                {
                    // Enum.Parse rejects unknown names and null (ArgumentNullException derives
                    // from ArgumentException), and both are reported as out of range.
                    throw new ArgumentOutOfRangeException("QueryType", dataCommandRow.QueryType, "Unknown query type");
                }

                switch (queryType)
                {
                    case QueryType.Select:
                        dataAdapter.SelectCommand = command;
                        break;
                    case QueryType.Insert:
                        dataAdapter.InsertCommand = command;
                        break;
                    case QueryType.Update:
                        dataAdapter.UpdateCommand = command;
                        break;
                    case QueryType.Delete:
                        dataAdapter.DeleteCommand = command;
                        break;
                    default:
                        // Catches values that parse but have no slot here, such as None or a
                        // numeric string that names no member.
                        throw new ArgumentOutOfRangeException("QueryType", dataCommandRow.QueryType, "Unknown query type");
                }
            }

            return dataAdapter;
        }

        /// <summary>
        /// Only keys that match a parameter already defined on the select command are applied.
        /// Other keys are ignored, and a null dictionary changes nothing. Assigned values stay on
        /// the parameters until they are overwritten.
        /// </summary>
        public override void SetSelectParameters(IDbDataAdapter dataAdapter, IDictionary<string, object> parameters)
        {
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    if (dataAdapter.SelectCommand.Parameters.Contains(parameter.Key))
                    {
                        IDbDataParameter dbDataParam = (IDbDataParameter)dataAdapter.SelectCommand.Parameters[parameter.Key];
                        dbDataParam.Value = parameter.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Same rule as SetSelectParameters, applied to the delete command.
        /// </summary>
        public override void SetDeleteParameters(IDbDataAdapter dataAdapter, IDictionary<string, object> parameters)
        {
            IDbDataParameter dbDataParam = null;
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    if (dataAdapter.DeleteCommand.Parameters.Contains(parameter.Key))
                    {
                        dbDataParam = (IDbDataParameter)dataAdapter.DeleteCommand.Parameters[parameter.Key];
                        dbDataParam.Value = parameter.Value;
                    }
                }
            }
        }

        /// <summary>
        /// The adapter must be an OracleDataAdapter; any other type fails the cast.
        /// </summary>
        public override CancellationRegistration RegisterForCancellation(IDbDataAdapter dataAdapter, CancellationToken cancellationToken)
        {
            return new OracleDataAdapterCancellationRegistration((OracleDataAdapter)dataAdapter, cancellationToken);
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// The command type is parsed from its enum name, for example "Text" or "StoredProcedure",
        /// and an unknown name throws. Parameters are added in configuration order.
        /// </summary>
        private OracleCommand CreateOracleCommand(DataAccessManagerConfig.DataCommandRow dataCommandRow)
        {
            OracleCommand retVal;

            OracleCommand command = new OracleCommand
            {
                CommandText = dataCommandRow.CommandText,
                CommandType = (CommandType)Enum.Parse(typeof(CommandType), dataCommandRow.CommandType)
            };
            retVal = command;

            foreach (DataAccessManagerConfig.ParameterDefinitionsRow parametersRow in dataCommandRow.GetParameterDefinitionsRows())
            {
                retVal.Parameters.Add(this.CreateOracleParameter(parametersRow));
            }
            // ODP.NET binds parameters by position unless BindByName is set, so here the
            // configured parameters are matched by name.
            retVal.BindByName = true;
            // A size of -1 has ODP.NET fetch entire LONG and LOB values up front.
            retVal.InitialLONGFetchSize = -1;
            retVal.InitialLOBFetchSize = -1;

            return retVal;
        }

        /// <summary>
        /// Source column and type are copied only when the configuration row has them; otherwise
        /// the provider defaults stay. The type goes through GetDBType, so an unknown type name
        /// becomes String.
        /// </summary>
        private OracleParameter CreateOracleParameter(DataAccessManagerConfig.ParameterDefinitionsRow parametersRow)
        {
            OracleParameter oracleParameter = new OracleParameter
            {
                ParameterName = parametersRow.ParameterName
            };

            if (!parametersRow.IsSourceColumnNameNull())
            {
                oracleParameter.SourceColumn = parametersRow.SourceColumnName;
            }
            if (!parametersRow.IsTypeNull())
            {
                oracleParameter.DbType = this.GetDBType(parametersRow.Type);
            }

            return oracleParameter;
        }

        /// <summary>
        /// ORA-00001 is Oracle's unique-constraint violation code; any other text goes to the base
        /// check.
        /// </summary>
        protected override bool IsPrimaryKeyViolation(string rowError)
        {
            return rowError.IndexOf("ORA-00001") != -1 || base.IsPrimaryKeyViolation(rowError);
        }

        /// <summary>
        /// Connection and transaction must be Oracle types; a null transaction casts to null
        /// without error.
        /// </summary>
        public override DbCommand CreateDbCommand(string sql, IDbConnection connection, IDbTransaction transaction)
        {
            OracleCommand command = new OracleCommand(sql, (OracleConnection)connection);
            command.Transaction = (OracleTransaction)transaction;
            return command;
        }

        /// <summary>
        /// Batches run one at a time, in script order, on the given connection and transaction. A
        /// failing batch stops the run and is rethrown as an ApplicationException that quotes the
        /// batch text, with the provider error as the inner exception. Batches before it have
        /// already executed, so undoing them depends on the transaction passed in.
        /// </summary>
        public override void RunScript(string script, IDbConnection connection, IDbTransaction transaction, Action<double> progressCallback)
        {
            // Hack: Normalize EOL so it's just \n. Otherwise the regex doesn't match and we run the entire script, rather than in pieces...
            script = script.Replace("\r\n", "\n");
            string[] commands = this.SplitScriptIntoBatches(script);

            for (int i = 0; i < commands.Length; i++)
            {
                string command = commands[i];
                using (var sqlCommand = CreateDbCommand(command, connection, transaction))
                {
                    try
                    {
                        sqlCommand.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        throw new ApplicationException($"Unable to run script: {command}", ex);
                    }
                    if (progressCallback != null)
                    {
                        // Reported after each batch as i divided by the batch count, so with 4
                        // batches the callback receives 0, 0.25, 0.5 and 0.75.
                        double currentProgress = (i / (double)commands.Length);

                        // Synchronous Progress Callbacks
                        progressCallback.Invoke(currentProgress);
                    }
                }
            }
        }

        /// <summary>
        /// Splits on ";;", trims each piece and drops empty ones. So "A;;", a newline and ";;B"
        /// yield just "A" and "B", and a trailing separator adds no empty batch.
        /// </summary>
        private string[] SplitScriptIntoBatches(string script)
        {
            return batchingRegex.Split(script)
                        .Select(b => b.Trim())
                        .Where(b => !string.IsNullOrEmpty(b))
                        .ToArray();
        }

        #endregion Private Methods
        /// <summary>
        /// Used to cancel the DataAdapter Update operation.
        /// </summary>
        public class OracleDataAdapterCancellationRegistration : DataAdapterCancellationRegistration
        {
            /// <summary>
            /// Kept so that the same delegate instance can be removed in UnregisterCancellation.
            /// </summary>
            private OracleRowUpdatingEventHandler _CancellationHandler;

            public OracleDataAdapterCancellationRegistration(OracleDataAdapter dataAdapter, CancellationToken cancellationToken)
                : base(dataAdapter, cancellationToken)
            {
            }

            /// <summary>
            /// The handler throws OperationCanceledException from the adapter's RowUpdating event
            /// once the token has been cancelled.
            /// </summary>
            protected override void RegisterCancellation()
            {
                _CancellationHandler = (s, e) => CancellationToken.ThrowIfCancellationRequested();
                ((OracleDataAdapter)DataAdapter).RowUpdating += _CancellationHandler;
            }
            /// <summary>
            /// Detaches the handler stored at registration and clears the field.
            /// </summary>
            protected override void UnregisterCancellation()
            {
                ((OracleDataAdapter)DataAdapter).RowUpdating -= _CancellationHandler;
                _CancellationHandler = null;
            }
        }
    }
}

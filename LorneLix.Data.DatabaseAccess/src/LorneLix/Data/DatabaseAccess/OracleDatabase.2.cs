/*
 * Connects the data-access layer to Oracle through ODP.NET. It lets the user create or edit
 * connection strings in a dialog loop, and checks each entry's database version and required
 * tables. It also builds OracleDataAdapters from configuration rows, runs scripts split into
 * batches, and hooks cancellation into adapter updates. The dialog loops keep going until the
 * DatabaseTypeConnString's Status reads Valid. TestConnectionString and the uniqueness checks
 * write that Status and ErrorMessage onto the object itself, so each loop decides by reading them
 * back. Errors are logged through GLog and shown with MessageBox before the user chooses to retry
 * or give up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Oracle.ManagedDataAccess.Client;
using lornelix.Data.DatabaseAccess.Interfaces;
using lornelix.Diagnostics;

namespace lornelix.Data.DatabaseAccess
{
    public class OracleDatabase : DatabaseType
    {
        /// <summary>
        /// Matches the literal two-character sequence ";;". It is compiled once per instance and
        /// reused by SplitScriptIntoBatches for every script run.
        /// </summary>
        Regex batchingRegex = new Regex(";;", RegexOptions.Compiled | RegexOptions.Singleline);

        public OracleDatabase(DataAccessManagerConfig.DatabaseTypesRow rDBTypes)
            : base(rDBTypes)
        {
        }

        public override DatabaseTypeConnString CreateConnString(List<DatabaseTypeConnString> connStringsList, Form owner)
        {
            DatabaseTypeConnString connString;
            using (StatusForm statusDlg = new StatusForm(owner))
            {
                // The dialog starts from a fresh string seeded with DefaultDatabaseName. The
                // variable is then replaced by the dialog's result on each OK.
                connString = new DatabaseTypeConnString(DefaultDatabaseName, null);

                using (OracleConnStringDialog dlg = new OracleConnStringDialog(this, connString))
                {
                    // Repeats until the entered string's Status is Valid. Cancel in the dialog, or
                    // No in either error prompt, leaves the method with null instead.
                    do
                    {
                        if (dlg.ShowDialog(owner) == DialogResult.OK)
                        {
                            connString = dlg.ConnectionString;

                            // Test Connection String
                            statusDlg.Information = "Testing Connection String";
                            
                            bool result;

                            // The current UserInterface is kept and swapped for a message-box one
                            // while TestWithUpgrade runs. The finally block puts the saved one
                            // back even if the test throws.
                            IUserInterface ui = UserInterface;
                            try
                            {
                                UserInterface = new MessageBoxUserInterface(null);
                                result = TestWithUpgrade(connString);
                            }
                            finally
                            {
                                UserInterface = ui;
                            }

                            // Answering Yes does not return. Control goes on to the uniqueness
                            // check, and the loop shows the dialog again while the status is not
                            // Valid.
                            if (!result)
                            {
                                GLog.Warning(connString.ErrorMessage);
                                DialogResult dr;
                                dr = MessageBox.Show(string.Format("{0}\n\nDo you want to enter the connection string again?", connString.ErrorMessage), "Connection String Invalid", MessageBoxButtons.YesNo, MessageBoxIcon.Error,
                                    MessageBoxDefaultButton.Button1);
                                if (dr == DialogResult.No)
                                {
                                    return null;
                                }
                            }
                            // Hides the status window before any further message box is shown.
                            statusDlg.HideStatus();
                            // Any entry in the list equal to the new string counts as a duplicate.
                            // Setting the status to Error keeps the loop from ending on Valid.
                            if (connStringsList.Contains(connString))
                            {
                                connString.Status = DatabaseTypeConnStringStatus.Error;
                                connString.ErrorMessage = "The connection string is not unique.";
                                GLog.Warning(connString.ErrorMessage);
                                DialogResult dr = MessageBox.Show("The connection string entered is not unique. Do you want to change the connection string so it is unique?", "Connection String Invalid", MessageBoxButtons.YesNo,
                                   MessageBoxIcon.Error,
                                   MessageBoxDefaultButton.Button1);
                                if (dr == DialogResult.No)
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
                    while (connString.Status != DatabaseTypeConnStringStatus.Valid);
                }
            }
            return connString;
        }

        /// <summary>
        /// Works like CreateConnString, with two differences. It tests through TestConnectionString
        /// directly with no status window or UserInterface swap, and it returns null on any cancel
        /// or No answer.
        /// </summary>
        public override DatabaseTypeConnString ModifyConnString(List<DatabaseTypeConnString> connStringsList, DatabaseTypeConnString connString, Form owner)
        {
            DatabaseTypeConnString newConnString = null;
            using (OracleConnStringDialog dlg = new OracleConnStringDialog(this, connString))
            {
                do
                {
                    if (dlg.ShowDialog(owner) == DialogResult.OK)
                    {
                        newConnString = dlg.ConnectionString;
                        if (!TestConnectionString(newConnString))
                        {
                            GLog.Warning(newConnString.ErrorMessage);
                            DialogResult dr;
                            dr = MessageBox.Show(string.Format("{0}\n\nDo you want to enter the connection string again?", newConnString.ErrorMessage), "Connection String Invalid", MessageBoxButtons.YesNo, MessageBoxIcon.Error,
                                MessageBoxDefaultButton.Button1);
                            if (dr == DialogResult.No)
                            {
                                return null;
                            }
                        }
                        // An unchanged string would match its own entry in the list. So duplicates
                        // are only looked for when the text differs from the original.
                        if (newConnString.ConnectionString != connString.ConnectionString && connStringsList.Contains(newConnString))
                        {
                            newConnString.Status = DatabaseTypeConnStringStatus.Error;
                            newConnString.ErrorMessage = "The connection string is not unique.";
                            GLog.Warning(newConnString.ErrorMessage);
                            DialogResult dr = MessageBox.Show("The connection string entered is not unique. Do you want to change the connection string so it is unique?", "Connection String Invalid", MessageBoxButtons.YesNo,
                                MessageBoxIcon.Error,
                                MessageBoxDefaultButton.Button1);
                            if (dr == DialogResult.No)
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
                while (newConnString.Status != DatabaseTypeConnStringStatus.Valid);
            }
            return newConnString;
        }

        /// <summary>
        /// Opens a connection, checks the version, then checks for the required tables, stopping at
        /// the first failure. The outcome goes onto connString as Status and ErrorMessage as well
        /// as into the return value. Any exception, including a failed Open, becomes Status Error
        /// with the exception message.
        /// </summary>
        public override bool TestConnectionString(DatabaseTypeConnString connString)
        {
            
            using (OracleConnection conn = new OracleConnection(connString.ConnectionString))
            {
                try
                {
                    conn.Open();

                    if (!IsCorrectVersion(conn, null))
                    {
                        // Both values are read only to build the message; the decision was already
                        // made by IsCorrectVersion.
                        decimal expected = ExpectedDatabaseVersion();
                        decimal actual = GetDatabaseVersion(conn, null);

                        connString.Status = DatabaseTypeConnStringStatus.InvalidVersion;
                        connString.ErrorMessage = string.Format(
                            "Database version ({0}) does not match expected version ({1}).", actual, expected);
                        GLog.Warning(connString.ErrorMessage);
                        return false;
                    }

                    List<string> missingTables = GetMissingTables(conn);
                    if (missingTables.Count > 0)
                    {
                        string err = string.Format("The following required tables are not present at the location specified.\n\n{0}",
                            string.Join(Environment.NewLine, missingTables));

                        // Missing tables are reported with the same InvalidVersion status as a
                        // version mismatch, so callers cannot tell the two apart by Status alone.
                        connString.Status = DatabaseTypeConnStringStatus.InvalidVersion;
                        connString.ErrorMessage = err;
                        GLog.Warning(connString.ErrorMessage);
                        return false;
                    }

                    // The early returns above skip Close, but the using block still disposes the
                    // connection on every path.
                    conn.Close();
                }
                catch (Exception e)
                {
                    GLog.Warning(e);
                    connString.Status = DatabaseTypeConnStringStatus.Error;
                    connString.ErrorMessage = string.Format("Connection String Invalid.\nException Message: {0}.", e.Message);
                    return false;
                }
            }
            // Valid is set only when no check failed and nothing threw.
            connString.Status = DatabaseTypeConnStringStatus.Valid;
            return true;
        }

        /// <summary>
        /// Runs ExistenceCheckSQL and compares the first column of every returned row with each
        /// name in RequiredTables. The comparison is exact and case-sensitive. For example, if
        /// RequiredTables is {"A","B"} and the query returns only "A", the result is ["B"]. An
        /// empty RequiredTables gives an empty list.
        /// </summary>
        private List<string> GetMissingTables(OracleConnection conn)
        {
            var missingTables = new List<string>();

            var command = new OracleCommand(ExistenceCheckSQL, conn);
            var adapter = new OracleDataAdapter(command);
            var table = new DataTable();
            adapter.Fill(table);

            foreach (var requiredTable in RequiredTables)
            {
                bool found = false;
                foreach (DataRow row in table.Rows)
                {
                    if (requiredTable == row[0].ToString())
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    missingTables.Add(requiredTable);
                }
            }

            return missingTables;
        }

        public override IDbConnection GetActiveConnection()
        {
            // Returns an unopened connection; the caller opens and disposes it.
            return GetConnection(ActiveConnString.ConnectionString);
        }

        public override IDbConnection GetConnection(string connectionString)
        {
            // A null or empty string gives null rather than a connection object, so callers must
            // check the result.
            if (!string.IsNullOrEmpty(connectionString))
            {
                return new OracleConnection(connectionString);
            }

            return null;
        }

        public override Type GetConnectionType()
        {
            return typeof(OracleConnection);
        }

        /// <summary>
        /// Maps the exact, case-sensitive name of a DbType member to that member. Any other text
        /// falls back to String, so "int32" or "Integer" both become DbType.String.
        /// </summary>
        public override System.Data.DbType GetDBType(string typeName)
        {
            switch (typeName)
            {
                case "AnsiString":
                    return System.Data.DbType.AnsiString;
                case "AnsiStringFixedLength":
                    return System.Data.DbType.AnsiStringFixedLength;
                case "Binary":
                    return System.Data.DbType.Binary;
                case "Boolean":
                    return System.Data.DbType.Boolean;
                case "Byte":
                    return System.Data.DbType.Byte;
                case "Currency":
                    return System.Data.DbType.Currency;
                case "Date":
                    return System.Data.DbType.Date;
                case "DateTime":
                    return System.Data.DbType.DateTime;
                case "Decimal":
                    return System.Data.DbType.Decimal;
                case "Double":
                    return System.Data.DbType.Double;
                case "Guid":
                    return System.Data.DbType.Guid;
                case "Int16":
                    return System.Data.DbType.Int16;
                case "Int32":
                    return System.Data.DbType.Int32;
                case "Int64":
                    return System.Data.DbType.Int64;
                case "Object":
                    return System.Data.DbType.Object;
                case "SByte":
                    return System.Data.DbType.SByte;
                case "Single":
                    return System.Data.DbType.Single;
                case "String":
                    return System.Data.DbType.String;
                case "StringFixedLength":
                    return System.Data.DbType.StringFixedLength;
                case "Time":
                    return System.Data.DbType.Time;
                case "UInt16":
                    return System.Data.DbType.UInt16;
                case "UInt32":
                    return System.Data.DbType.UInt32;
                case "UInt64":
                    return System.Data.DbType.UInt64;
                case "VarNumeric":
                    return System.Data.DbType.VarNumeric;
                default:
                    return System.Data.DbType.String;
            }
        }

        /// <summary>
        /// Builds one adapter from all command rows under the config row, assigning each command by
        /// its QueryType. A later row with the same QueryType replaces the earlier command.
        /// </summary>
        public override IDbDataAdapter CreateDataAdapter(DataAccessManagerConfig.DataAdapterRow dataAdapterRow)
        {
            var dataAdapter = new OracleDataAdapter();
            OracleCommand cmdCommand = null;
            QueryType queryType = QueryType.None;
            // ContinueUpdateOnError makes Update go on past rows that fail instead of stopping at
            // the first error.
            dataAdapter.RowUpdated += DataAdapter_RowUpdated;
            dataAdapter.ContinueUpdateOnError = true;

            foreach (DataAccessManagerConfig.DataCommandRow dataCommandRow in dataAdapterRow.GetDataCommandRows())
            {
                cmdCommand = CreateOracleCommand(dataCommandRow);

                try
                {
                    // Enum.Parse is case-sensitive and throws ArgumentException for an unknown
                    // name (ArgumentNullException derives from it). That is rethrown as the same
                    // ArgumentOutOfRangeException the default branch uses.
                    queryType = (QueryType)Enum.Parse(typeof(QueryType), dataCommandRow.QueryType);
                }
                catch (ArgumentException)
                {
                    throw new ArgumentOutOfRangeException("QueryType", dataCommandRow.QueryType, "Unknown query type");
                }

                // Select, Insert, Update and Delete are the only accepted kinds; None or any other
                // parsed value throws.
                switch (queryType)
                {
                    case QueryType.Select:
                        dataAdapter.SelectCommand = cmdCommand;
                        break;
                    case QueryType.Insert:
                        dataAdapter.InsertCommand = cmdCommand;
                        break;
                    case QueryType.Update:
                        dataAdapter.UpdateCommand = cmdCommand;
                        break;
                    case QueryType.Delete:
                        dataAdapter.DeleteCommand = cmdCommand;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("QueryType", dataCommandRow.QueryType, "Unknown query type");
                }
            }

            return dataAdapter;
        }

        /// <summary>
        /// Copies dictionary values onto SelectCommand parameters whose names match the keys. Keys
        /// with no matching parameter are skipped, and a null dictionary changes nothing.
        /// </summary>
        public override void SetSelectParameters(IDbDataAdapter dataAdapter, IDictionary parameters)
        {
            IDbDataParameter parameter = null;

            if (parameters != null)
            {
                foreach (DictionaryEntry param in parameters)
                {
                    if (dataAdapter.SelectCommand.Parameters.Contains(param.Key.ToString()))
                    {
                        parameter = dataAdapter.SelectCommand.Parameters[param.Key.ToString()] as IDbDataParameter;
                        parameter.Value = param.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Same matching as SetSelectParameters, applied to DeleteCommand.
        /// </summary>
        public override void SetDeleteParameters(IDbDataAdapter dataAdapter, IDictionary parameters)
        {
            IDbDataParameter parameter = null;

            if (parameters != null)
            {
                foreach (DictionaryEntry param in parameters)
                {
                    if (dataAdapter.DeleteCommand.Parameters.Contains(param.Key.ToString()))
                    {
                        parameter = dataAdapter.DeleteCommand.Parameters[param.Key.ToString()] as IDbDataParameter;
                        parameter.Value = param.Value;
                    }
                }
            }
        }

        public override CancellationRegistration RegisterForCancellation(IDbDataAdapter dataAdapter, CancellationToken cancellationToken)
        {
            // The "as" cast turns an adapter of any other type into null before it reaches the
            // registration.
            return new OracleDataAdapterCancellationRegistration(dataAdapter as OracleDataAdapter, cancellationToken);
        }

        private OracleCommand CreateOracleCommand(DataAccessManagerConfig.DataCommandRow dataCommandRow)
        {
            // CommandType must be an exact System.Data.CommandType name such as "Text" or
            // "StoredProcedure"; anything else throws here.
            OracleCommand command = new OracleCommand()
            {
                CommandText = dataCommandRow.CommandText,
                CommandType = (System.Data.CommandType)System.Enum.Parse(typeof(System.Data.CommandType), dataCommandRow.CommandType),
            };

            foreach (DataAccessManagerConfig.ParameterDefinitionsRow parametersRow in dataCommandRow.GetParameterDefinitionsRows())
            {
                command.Parameters.Add(CreateOracleParameter(parametersRow));
            }

            // BindByName makes ODP.NET bind parameters by name rather than by position in the SQL.
            // That lets parameter rows be listed in any order.
            command.BindByName = true;
            // A fetch size of -1 tells ODP.NET to fetch whole LONG and LOB values in the first
            // fetch instead of a prefix.
            command.InitialLONGFetchSize = -1;
            command.InitialLOBFetchSize = -1;

            return command;
        }

        /// <summary>
        /// ParameterName is always set. SourceColumn and DbType are set only when the row has them,
        /// otherwise the provider defaults stay.
        /// </summary>
        private OracleParameter CreateOracleParameter(DataAccessManagerConfig.ParameterDefinitionsRow parametersRow)
        {
            OracleParameter parameter = new OracleParameter()
            {
                ParameterName = parametersRow.ParameterName,
            };

            if (!parametersRow.IsSourceColumnNameNull())
            {
                parameter.SourceColumn = parametersRow.SourceColumnName;
            }

            if (!parametersRow.IsTypeNull())
            {
                parameter.DbType = GetDBType(parametersRow.Type);
            }

            return parameter;
        }

        protected override bool IsPrimaryKeyViolation(string rowError)
        {
            // ORA-00001 is Oracle's unique-constraint error code. Finding it anywhere in the row
            // error counts as a key violation; otherwise the base class decides.
            return (rowError.IndexOf("ORA-00001") != -1) || 
                base.IsPrimaryKeyViolation(rowError);
        }

        public override System.Data.Common.DbCommand CreateDbCommand(string sql, IDbConnection connection, IDbTransaction transaction)
        {
            // The casts require Oracle objects and throw InvalidCastException for any other
            // provider. A null transaction casts to null, leaving the command outside a
            // transaction.
            var command = new OracleCommand(sql, (OracleConnection)connection);
            command.Transaction = (OracleTransaction)transaction;

            return command;
        }

        /// <summary>
        /// Executes the script's batches one at a time in order on the caller's connection and
        /// transaction. The first failing batch stops the run and is wrapped in an
        /// ApplicationException that carries its SQL text. Batches already run are not undone here.
        /// </summary>
        public override void RunScript(string script, IDbConnection connection, IDbTransaction transaction, Action<double> progressCallback)
        {
            // Line endings are made uniform as "\n" before splitting, so the text of each batch
            // sent to the server uses LF only.
            script = script.Replace("\r\n", "\n");
            string[] batches = SplitScriptIntoBatches(script);

            for(int i = 0; i < batches.Length; i++)
            {
                string sql = batches[i];
                using (var command = CreateDbCommand(sql, connection, transaction))
                {
                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        throw new ApplicationException(string.Format("Unable to run script: {0}", sql), e);
                    }
                    if (progressCallback != null)
                    {
                        // Progress is reported after each batch as i divided by the count, using
                        // the index rather than i + 1. With 4 batches the callback gets 0, 0.25,
                        // 0.5 and 0.75, and never 1.0.
                        double progress = (double)i / batches.Length;
                        progressCallback(progress);
                    }
                }
            }
        }

        // Splits an upgrade script into batches of SQL commands - separating batches using 2 semicolons ";;"
        private string[] SplitScriptIntoBatches(string script)
        {
            // Trims each piece and drops empty ones, and single semicolons stay inside their
            // batch. "A;;\n;;B" becomes ["A","B"], because the whitespace-only middle piece trims
            // to empty.
            return batchingRegex.Split(script).Select(b => b.Trim()).Where(b => !string.IsNullOrEmpty(b)).ToArray();
        }

        /// <summary>
        /// Cancels an adapter Update by throwing OperationCanceledException from RowUpdating, which
        /// fires before each row is sent. Rows already updated stay updated.
        /// </summary>
        public class OracleDataAdapterCancellationRegistration : DataAdapterCancellationRegistration
        {
            private OracleRowUpdatingEventHandler _CancellationHandler;

            public OracleDataAdapterCancellationRegistration(OracleDataAdapter dataAdapter, CancellationToken cancellationToken)
                : base(dataAdapter, cancellationToken)
            {

            }

            protected override void RegisterCancellation()
            {
                // The lambda is stored in a field because removing an event handler needs the same
                // delegate instance that was added.
                _CancellationHandler = (s, e) => CancellationToken.ThrowIfCancellationRequested();
                ((OracleDataAdapter)DataAdapter).RowUpdating += _CancellationHandler;
            }

            protected override void UnregisterCancellation()
            {
                ((OracleDataAdapter)DataAdapter).RowUpdating -= _CancellationHandler;
                // Clearing the field drops the reference to the handler once it is detached.
                _CancellationHandler = null;
            }
        }
    }
    
}

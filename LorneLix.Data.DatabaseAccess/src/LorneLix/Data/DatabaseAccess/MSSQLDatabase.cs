/*
 * Provides the SQL Server side of a database type. It creates and edits connection strings through
 * a dialog, and tests a string by opening it and checking the database version and the required
 * tables. It builds connections, commands, parameters and data adapters from configuration rows,
 * and runs scripts split into GO-separated batches. The dialog methods repeat until the entered
 * string's Status is Valid or the user answers No, rejecting any string already in the list passed
 * in. Adapters from CreateDataAdapter get their values through SetSelectParameters and
 * SetDeleteParameters, and RegisterForCancellation can tie them to a cancellation token.
 */
namespace LorneLix.Data.DatabaseAccess
{
    using LorneLix.Data.DatabaseAccess.Interactions;
    using LorneLix.Data.DatabaseAccess.Interfaces;

    using Serilog;

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Implements DatabaseType functionality specific to MSSQL Server.
    /// </summary>
    public class MSSQLDatabase : DatabaseType
    {
        private static readonly ILogger _logger = Log.ForContext<MSSQLDatabase>();

        /// <summary>
        /// Splits a script on a GO keyword that has whitespace before it, an optional semicolon
        /// after it, and no non-whitespace character right after that. Matching ignores case, so
        /// "go" also splits, while "GOTO" does not because T follows. A GO at the very start of the
        /// script has no whitespace before it and is not matched.
        /// </summary>
        private Regex batchingRegex = new Regex("\\s+GO;?(?!\\S)\\s?", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MSSQLDatabase" /> class using the specified
        /// configuration details.
        /// </summary>
        /// <param name="rDBTypes">The r DB types.</param>
        public MSSQLDatabase(DataAccessManagerConfig.DatabaseTypesRow rDBTypes)
            : base(rDBTypes)
        {
        }

        #endregion Constructors

        #region Properties

        #endregion Properties

        #region Methods

        /// <summary>
        /// Creates the conn string.
        /// </summary>
        /// <param name="connStringsList">The conn strings list.</param>
        /// <param name="owner">The owner.</param>
        /// <returns>The new connection string object, or <c>null</c> if cancelled.</returns>
        public override DatabaseTypeConnString CreateConnString(List<DatabaseTypeConnString> connStringsList, Form owner)
        {
            MSSQLDatabase mssqlDB = this;
            DatabaseTypeConnString writeConnString = null;
            // A blank placeholder for the dialog to edit. Its ID is DefaultDatabaseName and its
            // connection string is null.
            DatabaseTypeConnString tempConnection = new DatabaseTypeConnString(DefaultDatabaseName, null);
            using (StatusForm StatusForm = new StatusForm(owner))
            {
                using (MSSQLConnStringDialog connDialog = new MSSQLConnStringDialog(mssqlDB, tempConnection)) // Create the NewConnStringDialog
                {
                    do
                    {
                        // OK hands back the edited string; any other result leaves the method with
                        // null.
                        if (connDialog.ShowDialog(owner) == DialogResult.OK)
                        {
                            writeConnString = connDialog.ConnectionString;
                            StatusForm.Information = "Testing Connection String";
                            bool validated;
                            // The current UserInterface is replaced during the test so that
                            // prompts raised by TestWithUpgrade appear as message boxes with no
                            // owner window. The finally block restores it even if the test throws.
                            var currentInteraction = UserInterface;
                            try
                            {
                                UserInterface = new MessageBoxUserInterface(null);
                                validated = TestWithUpgrade(writeConnString);
                            }
                            finally
                            {
                                UserInterface = currentInteraction;
                            }
                            // A failed test only asks whether to retry. Answering Yes falls
                            // through to the duplicate check and then to the loop condition, which
                            // sends the user back to the dialog because the Status is not Valid.
                            if (!validated)
                            {
                                string message = writeConnString.ErrorMessage;
                                _logger.Warning("Connection string has an Error: {Error}", message);
                                if (MessageBox.Show(string.Format("{0}\n\nDo you want to enter the connection string again?", message), "Connection String Invalid", MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1) == DialogResult.No)
                                {
                                    return null;  // they clicked cancel...
                                }
                            }
                            StatusForm.HideStatus();
                            // Contains uses DatabaseTypeConnString.Equals, so a string counts as a
                            // duplicate only when its connection text, its ID and its default flag
                            // all match an entry in the list.
                            if (connStringsList.Contains(writeConnString))
                            {
                                // Status is set before ErrorMessage because the Status setter
                                // clears the message for any value other than Error. The Error
                                // status also keeps the loop going if the user chooses to retry.
                                writeConnString.Status = DatabaseTypeConnStringStatus.Error;
                                writeConnString.ErrorMessage = "The connection string is not unique.";
                                _logger.Warning("Connection string has an Error: {Error}", writeConnString.ErrorMessage);
                                if (MessageBox.Show("The connection string entered is not unique. Do you want to change the connection string so it is unique?", "Connection String Invalid", MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1) == DialogResult.No)
                                {
                                    return null;      // they clicked cancel...
                                }
                            }
                        }
                        else
                        {
                            return null;              // they clicked cancel...
                        }
                    } while (writeConnString.Status != DatabaseTypeConnStringStatus.Valid);
                }
            }
            return writeConnString;
        }

        /// <summary>
        /// Modifies the conn string.
        /// </summary>
        /// <param name="connStringsList">The conn strings list.</param>
        /// <param name="connString">The conn string.</param>
        /// <param name="owner">The owner.</param>
        /// <returns>The new connection string object, or <c>null</c> if cancelled.</returns>
        public override DatabaseTypeConnString ModifyConnString(List<DatabaseTypeConnString> connStringsList, DatabaseTypeConnString connString, Form owner)
        {
            DatabaseTypeConnString tempConnection = null;
            // This dialog is not shown with an owner. It starts from the caller's existing
            // connString instead of a blank placeholder.
            MSSQLConnStringDialog connDialog = new MSSQLConnStringDialog(this, connString);
            do
            {
                if (connDialog.ShowDialog() == DialogResult.OK)
                {
                    tempConnection = connDialog.ConnectionString;
                    // TestConnectionString records its reason in Status and ErrorMessage, and that
                    // message is shown to the user before asking whether to retry.
                    if (!TestConnectionString(tempConnection))
                    {
                        _logger.Warning("Connection string has an Error: {Error}", tempConnection.ErrorMessage);
                        if (MessageBox.Show(string.Format("{0}\n\nDo you want to enter the connection string again?", tempConnection.ErrorMessage), "Connection String Invalid", MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1) == DialogResult.No)
                        {
                            return null;      // they clicked cancel...
                        }
                    }

                    // The duplicate check is skipped when the text is unchanged, so a string that
                    // is already in the list is not reported as a duplicate of itself.
                    if (tempConnection.ConnectionString != connString.ConnectionString && connStringsList.Contains(tempConnection))
                    {
                        tempConnection.Status = DatabaseTypeConnStringStatus.Error;
                        tempConnection.ErrorMessage = "The connection string is not unique.";
                        _logger.Warning("Connection string has an Error: {Error}", tempConnection.ErrorMessage);
                        if (MessageBox.Show("The connection string entered is not unique. Do you want to change the connection string so it is unique?", "Connection String Invalid", MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1) == DialogResult.No)
                        {
                            // The owner form is re-enabled on this cancel path before returning
                            // null.
                            owner.Enabled = true;
                            return null;      // they clicked cancel...
                        }
                    }
                }
                else
                {
                    return null;              // they clicked cancel...
                }
            } while (tempConnection.Status != DatabaseTypeConnStringStatus.Valid);

            return tempConnection;
        }

        /// <summary>
        /// Tests the connection string.
        /// </summary>
        /// <param name="connString">The conn string.</param>
        /// <returns></returns>
        public override bool TestConnectionString(DatabaseTypeConnString connString)
        {
            //validate the sql server connection string
            using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connString.ConnectionString))
            {
                // Any exception from opening the connection, checking the version or reading the
                // table list is handled by the catch below, which sets the status to Error.
                try
                {
                    conn.Open();
                    // A wrong database version fails the test before the table check. Both
                    // versions go into the message, for example "Database version (3.1) does not
                    // match expected version (3.2)."
                    if (!IsCorrectVersion(conn, null))
                    {
                        decimal expectedDBVersion = ExpectedDatabaseVersion();
                        decimal actualDBVersion = GetDatabaseVersion(conn, null);
                        // InvalidVersion is not Error, so its setter clears ErrorMessage, and the
                        // message must be assigned after the status.
                        connString.Status = DatabaseTypeConnStringStatus.InvalidVersion;
                        connString.ErrorMessage = string.Format("Database version ({0}) does not match expected version ({1}).", actualDBVersion, expectedDBVersion);
                        _logger.Warning("Connection string has an Error: {Error}", connString.ErrorMessage);
                        return false;
                    }

                    // A missing required table also yields InvalidVersion. The log lists every
                    // missing table with the password masked, while the user message shows at most
                    // 10 of them.
                    var missingTables = GetMissingTables(conn);
                    if (missingTables.Count > 0)
                    {
                        _logger.Warning("The following required tables are not present in {ConnectionString}: {MissingTables}", connString.GetSafeConnectionString(), string.Join(Environment.NewLine, missingTables));
                        string message;
                        const int maxTablesToShow = 10;
                        // With 13 missing tables the message shows the first 10 followed by the
                        // line "(3 more tables not shown)".
                        if (missingTables.Count > maxTablesToShow)
                        {
                            List<string> tablesShown = missingTables.Take(maxTablesToShow).ToList();
#pragma warning disable CA1305 // Specify IFormatProvider
                            tablesShown.Add($"({missingTables.Count - tablesShown.Count} more tables not shown)");
#pragma warning restore CA1305 // Specify IFormatProvider
                            message = string.Format("The following required tables are not present at the location specified.\n\n{0}", string.Join(Environment.NewLine, tablesShown));
                        }
                        else
                        {
                            message = string.Format("The following required tables are not present at the location specified.\n\n{0}", string.Join(Environment.NewLine, missingTables));
                        }

                        connString.Status = DatabaseTypeConnStringStatus.InvalidVersion;
                        connString.ErrorMessage = message;
                        return false;
                    }
                    // Cancels the open to the database...
                    conn.Close();
                }
                catch (Exception e)
                {
                    // Any exception sets Status to Error and puts the exception text into
                    // ErrorMessage. The using block still disposes the connection.
                    _logger.Warning(e, "Unexpected error");
                    connString.Status = DatabaseTypeConnStringStatus.Error;
                    connString.ErrorMessage = string.Format("Connection String Invalid.\nException Message: {0}.", e.Message);
                    return false;
                }

                // A string already marked Active keeps that status after a successful test; any
                // other status becomes Valid, which also clears its ErrorMessage.
                if (connString.Status != DatabaseTypeConnStringStatus.Active)
                {
                    connString.Status = DatabaseTypeConnStringStatus.Valid;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs ExistenceCheckSQL on the open connection and takes column 0 of each row as a table
        /// name. Returns the RequiredTables entries missing from that set, compared without regard
        /// to case and with duplicates removed. An empty list means every required table exists.
        /// </summary>
        private List<string> GetMissingTables(System.Data.SqlClient.SqlConnection conn)
        {
            var existingTables = new HashSet<string>();
            using (var command = new System.Data.SqlClient.SqlCommand(ExistenceCheckSQL, conn))
            {
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        existingTables.Add(reader.GetString(0));
                    }
                }
            }

            var missingTables = RequiredTables.Except(existingTables, StringComparer.OrdinalIgnoreCase).ToList();
            return missingTables;
        }

        /// <summary>
        /// Gets and returns the Type of the connection.
        /// </summary>
        /// <returns></returns>
        public override Type GetConnectionType()
        {
            // The type of connection that GetConnection creates.
            return typeof(System.Data.SqlClient.SqlConnection);
        }

        /// <summary>
        /// This method returns the connection for the currently active connection string.
        /// </summary>
        /// <returns>The Data Connection</returns>
        public override System.Data.IDbConnection GetActiveConnection()
        {
            // Returns null when there is no active connection string or its text is empty.
            return GetConnection(ActiveConnString?.ConnectionString);
        }

        /// <summary>
        /// Gets an IDbConnection for the specified connection string.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public override System.Data.IDbConnection GetConnection(string connectionString)
        {
            // The connection is returned unopened and the caller owns it. A null or empty string
            // yields null instead of an exception.
            if (!string.IsNullOrEmpty(connectionString))
            {
                return new System.Data.SqlClient.SqlConnection(connectionString);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the DBType based on the supplied type.
        /// </summary>
        /// <param name="typeName">Name of the office col type.</param>
        /// <returns></returns>
        public override System.Data.DbType GetDBType(string typeName)
        {
#pragma warning restore CA1508 // Avoid dead conditional code

            // Names match exactly and are case-sensitive, so "int32" or an unknown name falls to
            // the String default rather than throwing.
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
#pragma warning disable CA1508 // Avoid dead conditional code
        }

        /// <summary>
        /// Returns a new <see cref="System.Data.Common.DbDataAdapter">DbDataAdapter</see> object as configured by the
        /// <see cref="DataAccessManagerConfig.DataAdapterRow">DataAdapterRow</see> configuration settings.
        /// </summary>
        /// <param name="dataAdapterRow"></param>
        /// <returns></returns>
        public override System.Data.Common.DbDataAdapter CreateDataAdapter(DataAccessManagerConfig.DataAdapterRow dataAdapterRow)
        {
            var adapter = new System.Data.SqlClient.SqlDataAdapter();
            System.Data.SqlClient.SqlCommand command = null;
            QueryType queryType = QueryType.None;

            // DataAdapter_RowUpdated handles every row that this adapter updates.
            adapter.RowUpdated += new System.Data.SqlClient.SqlRowUpdatedEventHandler(DataAdapter_RowUpdated);
            // When updating, the adapter records row errors and carries on with the remaining rows
            // instead of stopping at the first failure.
            adapter.ContinueUpdateOnError = true;

            // process all commands
            foreach (DataAccessManagerConfig.DataCommandRow commandRows in dataAdapterRow.GetDataCommandRows())
            {
                command = CreateSqlCommand(commandRows);
                try
                {
                    // Enum.Parse is case-sensitive here, and a name it does not know is reported
                    // as ArgumentOutOfRangeException rather than ArgumentException.
                    queryType = (QueryType)Enum.Parse(typeof(QueryType), commandRows.QueryType);
                }
                catch (ArgumentException)
                {
                    throw new ArgumentOutOfRangeException("QueryType", commandRows.QueryType, "Unknown query type");
                }

                // Each command row fills one slot of the adapter. If two rows share a query type,
                // the later one overwrites the earlier. A name that parses but is not one of the
                // four slots, such as None, throws.
                switch (queryType)
                {
                    case QueryType.Select:
                        adapter.SelectCommand = command;
                        break;

                    case QueryType.Insert:
                        adapter.InsertCommand = command;
                        break;

                    case QueryType.Update:
                        adapter.UpdateCommand = command;
                        break;

                    case QueryType.Delete:
                        adapter.DeleteCommand = command;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("QueryType", commandRows.QueryType, "Unknown query type");
                }
            }

            return adapter;
        }

        /// <summary>
        /// Sets the select parameters.
        /// </summary>
        /// <param name="dataAdapter">The data adapter.</param>
        /// <param name="parameters">The parameters.</param>
        public override void SetSelectParameters(System.Data.IDbDataAdapter dataAdapter, IDictionary<string, object> parameters)
        {
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> parameterPair in parameters)
                {
                    // Keys may be given with or without the leading "@". For example "Id" and
                    // "@Id" both target "@Id", and the key enumerated last sets its value. A key
                    // that has no matching parameter in the select command is ignored.
                    string parameterName = (parameterPair.Key.StartsWith("@") ? parameterPair.Key : "@" + parameterPair.Key);
                    if (dataAdapter.SelectCommand.Parameters.Contains(parameterName))
                    {
                        System.Data.IDbDataParameter parameter = (System.Data.IDbDataParameter)dataAdapter.SelectCommand.Parameters[parameterName];
                        parameter.Value = parameterPair.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the delete parameters.
        /// </summary>
        /// <param name="dataAdapter">The data adapter.</param>
        /// <param name="parameters">The parameters.</param>
        public override void SetDeleteParameters(System.Data.IDbDataAdapter dataAdapter, IDictionary<string, object> parameters)
        {
            System.Data.IDbDataParameter parameter = null;
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> parameterPair in parameters)
                {
                    // The "@" is always prepended here, even when the key already starts with one,
                    // so a key of "@Id" looks up "@@Id". A key that has no matching parameter is
                    // skipped.
                    if (dataAdapter.DeleteCommand.Parameters.Contains("@" + parameterPair.Key))
                    {
                        parameter = (System.Data.IDbDataParameter)dataAdapter.DeleteCommand.Parameters["@" + parameterPair.Key];
                        parameter.Value = parameterPair.Value;
                    }
                }
            }
        }

        /// <inheritdoc/>
        public override CancellationRegistration RegisterForCancellation(System.Data.IDbDataAdapter dataAdapter, System.Threading.CancellationToken cancellationToken)
        {
            // The adapter must be a SqlDataAdapter; otherwise the cast throws
            // InvalidCastException.
            return new SqlDataAdapterCancellationRegistration((System.Data.SqlClient.SqlDataAdapter)dataAdapter, cancellationToken);
        }

        /// <summary>
        /// Create a SqlCommand object using the specified data command row.
        /// </summary>
        /// <param name="dataCommandRow">DataCommandRow.</param>
        /// <returns>SqlCommand.</returns>
        private System.Data.SqlClient.SqlCommand CreateSqlCommand(DataAccessManagerConfig.DataCommandRow dataCommandRow)
        {
            System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand();
            command.CommandText = dataCommandRow.CommandText;
            // A null timeout in the row leaves the SqlCommand default in place.
            if (!dataCommandRow.IsCommandTimeoutNull())
            {
                command.CommandTimeout = dataCommandRow.CommandTimeout;   // if a null value is set (either on the database and not caught by our valididator
            }                                                             // or by our WizardPanels) then this will make the database default the value.
            // The command type name must match a CommandType member exactly, otherwise Enum.Parse
            // throws ArgumentException, which is not caught here.
            command.CommandType = (System.Data.CommandType)(Enum.Parse(typeof(System.Data.CommandType), dataCommandRow.CommandType));

            // Parameters are added in the order of the configuration rows.
            foreach (DataAccessManagerConfig.ParameterDefinitionsRow parameterDefinition in dataCommandRow.GetParameterDefinitionsRows())
            {
                command.Parameters.Add(CreateSqlParameter(parameterDefinition));
            }

            return command;
        }

        private System.Data.SqlClient.SqlParameter CreateSqlParameter(DataAccessManagerConfig.ParameterDefinitionsRow parametersRow)
        {
            System.Data.SqlClient.SqlParameter parameter = new System.Data.SqlClient.SqlParameter();
            parameter.ParameterName = parametersRow.ParameterName;
            if (!parametersRow.IsSourceColumnNameNull())
            {
                parameter.SourceColumn = parametersRow.SourceColumnName;
            }

            // The type name goes through GetDBType, so an unrecognised name becomes DbType.String.
            // When the row has no type, the SqlParameter default is kept.
            if (!parametersRow.IsTypeNull())
            {
                parameter.DbType = GetDBType(parametersRow.Type);
            }

            return parameter;
        }

        public override System.Data.Common.DbCommand CreateDbCommand(string sql, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
        {
            return new System.Data.SqlClient.SqlCommand(sql, (System.Data.SqlClient.SqlConnection)connection, (System.Data.SqlClient.SqlTransaction)transaction);
        }

        public override void RunScript(string script, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction, Action<double> progressCallback)
        {
            // Each batch runs as its own command on the shared connection and transaction. Zero
            // batches means nothing runs and the callback is never called.
            var batches = SplitScriptIntoBatches(script);
            for (int i = 0; i < batches.Length; i++)
            {
                var batch = batches[i];
                using (var command = new System.Data.SqlClient.SqlCommand(batch, (System.Data.SqlClient.SqlConnection)connection, (System.Data.SqlClient.SqlTransaction)transaction))
                {
                    // database upgrade scripts can take a long time to run,
                    // so they need a longer timeout than other SQL operations.
                    try
                    {
                        command.CommandTimeout = 600; // allow 10 minutes to upgrade database.
                        command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // The first failing batch stops the script, and its text goes into the
                        // exception message. Batches that ran before it have already executed;
                        // whether they are undone depends on the transaction the caller passed.
                        throw new ApplicationException(string.Format("Unable to run script: {0}", batch), ex);
                    }
                    if (progressCallback is not null)
                    {
                        // Progress is reported after each batch as index divided by (count - 1).
                        // With 5 batches the values are 0, 0.25, 0.5, 0.75 and 1.0, and a single
                        // batch reports 1.0.
                        double progressPercentage = batches.Length > 1 ? (double)i / ((double)(batches.Length - 1)) : 1.0;
                        progressCallback(progressPercentage);
                    }
                }
            }
        }

        private string[] SplitScriptIntoBatches(string script)
        {
            // Pieces are trimmed and empty ones are dropped, so blank text between two GO keywords
            // or after the last one adds no batch.
            return batchingRegex.Split(script).Select(b => b.Trim()).Where(b => !string.IsNullOrEmpty(b)).ToArray();
        }

        #endregion Methods

        #region Helper Classes

        /// <summary>
        /// Checks the cancellation token on the RowUpdating event of a SqlDataAdapter, so an update
        /// stops with OperationCanceledException before the next row once cancellation is
        /// requested.
        /// </summary>
        public class SqlDataAdapterCancellationRegistration : DataAdapterCancellationRegistration
        {
            private System.Data.SqlClient.SqlRowUpdatingEventHandler _CancellationHandler;

            public SqlDataAdapterCancellationRegistration(System.Data.SqlClient.SqlDataAdapter dataAdapter, CancellationToken cancellationToken)
                : base(dataAdapter, cancellationToken)
            {
            }

            protected override void RegisterCancellation()
            {
                // The handler is stored in a field so that UnregisterCancellation can detach the
                // exact same delegate instance.
                _CancellationHandler = (s, e) => { this.CancelIfRequested(this.CancellationToken); };
                ((System.Data.SqlClient.SqlDataAdapter)this.DataAdapter).RowUpdating += _CancellationHandler;
            }

            protected override void UnregisterCancellation()
            {
                ((System.Data.SqlClient.SqlDataAdapter)this.DataAdapter).RowUpdating -= _CancellationHandler;
                // The handler is cleared once it is detached, so the adapter keeps no reference to
                // this registration.
                _CancellationHandler = null;
            }

            private void CancelIfRequested(CancellationToken cancellationToken)
            {
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        #endregion Helper Classes
    }
}

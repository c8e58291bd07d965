/*
 * Tests the data access manager end to end against databases built for each test. It covers
 * loading and resaving settings and choosing an active connection string. It also covers
 * installing or upgrading tables through a user interface, reading and writing rows through
 * configured adapters, and the timed check that moves to the newest database while backing off
 * from failing ones. Each test writes a settings file, loads it, then inspects the manager's
 * static state and the oracle database type's connection strings. The xUnit collection attribute
 * runs these tests one after another, because they all touch the same static manager.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LorneLix.Data.DatabaseAccess;
using LorneLix.Data.DatabaseAccess.Exceptions;
using LorneLix.Net.Http;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace LorneLix.Tests.DataAccess
{
    [Collection("DataAccessManager")]
    public class DataAccessManagerTests : DataAccessTestBase
    {
        [Fact]
        public void LoadSettingsDecryptsValidatesAndPicksAnActiveStringThatWorks_SaveEncrypts_SinglePrunes()
        {
            // Version 2 is the version the upgrade test below reports as expected, so this
            // database tests Ok.
            var good = Database("good", 2);
            // The string points at a file that is never created in the test folder, so testing it
            // fails and it is marked Error.
            var missing = $"Data Source={Path.Combine(Folder, "missing.db")};User Id=engine;Password=pw;";
            // The settings name the broken string as active: the first string that tests Ok takes its place.
            WriteSettings("Ok", "broken", ("good", good), ("broken", missing));

            Load();

            Assert.Equal(DataSourceStatus.Ok, Source.Status);
            Assert.Same(Oracle, Source.ActiveDatabaseType);
            Assert.Equal("good", Oracle.ActiveConnString.ID);
            Assert.Equal(good, Oracle.ActiveConnString.ConnectionString);
            Assert.Equal(DatabaseTypeConnStringStatus.Active, Oracle.ActiveConnString.Status);
            Assert.Equal(DatabaseTypeConnStringStatus.Error, Oracle.GetConnStringByID("broken").Status);
            // The replacement of the active string is reported through the session callback, under
            // the database type's ID.
            Assert.Contains("Active connection string for 'oracle'", Session["oracle"]);

            // LoadSettings saved the file again: encrypted, and read back the same.
            var text = File.ReadAllText(SettingsFile.FullName);
            // The plain password must not appear anywhere in the saved file. The saved strings are
            // compared only after decryption.
            Assert.DoesNotContain("pw-good", text);
            var saved = new DataAccessManagerSettings();
            saved.ReadXml(SettingsFile.FullName);
            // The saved order matches the written order, with good first and missing second.
            Assert.Equal(new[] { good, missing }, saved.ConnectionStrings.Select(c => Encryption.Decrypt(c.ConnectionString)));
            Assert.Equal("good", saved.DatabaseTypeSettings.Single(t => t.DatabaseTypeID == "oracle").ActiveConnectionStringID);
            // The status is stored as text and parsed back into the enum.
            Assert.Equal(DataSourceStatus.Ok, (DataSourceStatus)Enum.Parse(typeof(DataSourceStatus), saved.DataSourceSettings.FindByDataSourceID(SourceId).DataSourceStatus));

            var before = DataAccessManager.DataSources;
            // A reload builds a new DataSources object rather than updating the old one. The
            // active string and both strings survive because they are read back from the resaved
            // file.
            DataAccessManager.ReloadSettings();
            Assert.NotSame(before, DataAccessManager.DataSources);
            Assert.Equal("good", Oracle.ActiveConnString.ID);
            Assert.Equal(2, Oracle.ConnectionStrings.Count);

            // Single mode keeps only the active string and writes the pruned list back to the
            // settings file.
            Load(Mode.Single);
            Assert.Equal(new[] { "good" }, Oracle.ConnectionStrings.Select(c => c.ID));
            saved = new DataAccessManagerSettings();
            saved.ReadXml(SettingsFile.FullName);
            Assert.Single(saved.ConnectionStrings);
            // With no string made active, Single mode removes none of them.
            WriteSettings("Ok", null, ("broken", missing), ("good", good));
            Load(Mode.Single);
            Assert.Equal(2, Oracle.ConnectionStrings.Count);
            Assert.DoesNotContain("pw", new DatabaseTypeConnString("last", "Data Source=x;Password=pw").GetSafeConnectionString());

            // Without a settings file the source is unconfigured, and a load that may not show setup says so.
            SettingsFile.Delete();
            // The source's status is set to Error as well as the exception reaching the caller.
            Assert.Throws<InvalidConfigurationException>(() => Load());
            Assert.Equal(DataSourceStatus.Error, Source.Status);
        }

        [Fact]
        public void TestWithUpgradeInstallsOrUpgradesAfterAYesAndInstallsNothingWithTheNullInterface()
        {
            WriteSettings("Ok", "good", ("good", Database("good", 2)));
            // The mode the programs load in: the shipped configuration lets it install.
            Load(DataAccessManagerMode.Updater);

            var fresh = new DatabaseTypeConnString("fresh", Database("fresh"));
            // Without a user interface that answers, a fresh database is not installed. The test
            // returns false, the error names the missing tables, and the schema stays empty.
            Assert.False(Oracle.TestWithUpgrade(fresh));
            Assert.Equal(DatabaseTypeConnStringStatus.InvalidVersion, fresh.Status);
            Assert.Contains("DatabaseVersion", fresh.ErrorMessage);
            Assert.Contains("DataItems", fresh.ErrorMessage);
            Assert.Equal(0m, Scalar(fresh.ConnectionString, "SELECT COUNT(*) FROM user_tables"));

            // This interface answers every question with Yes and records each message shown, so
            // the prompts can be checked afterwards.
            var yes = new AnsweringUserInterface(DialogResult.Yes);
            Oracle.UserInterface = yes;
            Assert.True(Oracle.TestWithUpgrade(fresh));
            Assert.Equal(DatabaseTypeConnStringStatus.Valid, fresh.Status);
            Assert.Equal(2m, Scalar(fresh.ConnectionString, "SELECT MAX(Version) FROM DatabaseVersion"));
            // Three objects are expected: the two tables and the index on DataItems.
            Assert.Equal(3m, Scalar(fresh.ConnectionString, "SELECT COUNT(*) FROM sqlite_master WHERE name IN ('DatabaseVersion', 'DataItems', 'IX_DataItems_Updated')"));
            Assert.Contains(yes.Messages, m => m.StartsWith("Are sure you want to install the tables for the oracle database"));
            Assert.Contains("Tables Successfully Installed", yes.Messages);

            var old = new DatabaseTypeConnString("old", Database("old", 1));
            // A version 1 database is upgraded in place. DatabaseVersion ends with a single row
            // holding 2, not a second row.
            Assert.True(Oracle.TestWithUpgrade(old));
            Assert.Contains("Database version (1) does not match expected version (2).", yes.Messages);
            Assert.Contains("Database Successfully upgraded", yes.Messages);
            Assert.Equal(2m, Scalar(old.ConnectionString, "SELECT MAX(Version) FROM DatabaseVersion"));
            Assert.Equal(1m, Scalar(old.ConnectionString, "SELECT COUNT(*) FROM DatabaseVersion"));

            // An install that fails part way leaves nothing behind.
            var taken = new DatabaseTypeConnString("taken", Database("taken"));
            // Creating DataItems first makes the install collide with an existing table, so it
            // fails after it has started.
            Scalar(taken.ConnectionString, "CREATE TABLE DataItems (Id VARCHAR2(200))");
            Assert.False(Oracle.TestWithUpgrade(taken));
            Assert.Equal(0m, Scalar(taken.ConnectionString, "SELECT COUNT(*) FROM sqlite_master WHERE name = 'DatabaseVersion'"));
        }

        [Fact]
        public void TheConfiguredAdapterReadsWritesCountsAndDeletesRowsAndTakesADuplicateKeyAsAnUpdate()
        {
            var good = Database("good", 2);
            WriteSettings("Ok", "good", ("good", good));
            Load();
            // A fixed timestamp lets the stored Updated value be compared exactly later.
            var day = new DateTime(2024, 5, 1, 12, 0, 0);

            var table = new DataTable("DataItems");
            // Reading into an empty table fills in its columns. The primary key is then set so
            // rows can be looked up with Find.
            DataAccessManager.ReadData("DataItems", table);
            Assert.Empty(table.Rows);
            table.PrimaryKey = new[] { table.Columns["Id"] };
            foreach (var id in new[] { "a", "b", "c" })
                table.Rows.Add(id, "value " + id, day);
            // The tuple is ordered inserted, updated, deleted. All three new rows are in the Added
            // state.
            Assert.Equal((3, 0, 0), DataAccessManager.UpdateData(table, "DataItems"));

            table.Rows.Find("a")["Value"] = "changed";
            table.Rows.Find("b").Delete();
            table.Rows.Add("d", "value d", day);
            using (var operation = DataAccessManager.PrepareUpdate("DataItems", CancellationToken.None))
            {
                // The counts follow the row states: d added, a modified, b deleted.
                Assert.Equal((1, 1, 1), DataAccessManager.UpdateData(table, operation));
                operation.Complete();
            }

            // "c" is already stored: the insert fails on the key and is sent again as an update.
            var again = new DataTable("DataItems");
            again.Columns.Add("Id", typeof(string));
            again.Columns.Add("Value", typeof(string));
            again.Columns.Add("Updated", typeof(DateTime));
            again.Rows.Add("c", "newer c", day.AddDays(1));
            again.Rows.Add("e", "value e", day);
            again.Rows.Add("f", "value f", day);
            // Every row of this table is in the Added state, including c, which already exists in
            // the database. The duplicate key turns c into the one update, while e and f are
            // inserts.
            var counts = DataAccessManager.UpdateData(again, "DataItems");
            Assert.Equal((2, 1, 0), (counts.insertedCount, counts.updatedCount, counts.deletedCount));

            // A fresh load has adapters that no operation has used yet.
            DataAccessManager.ReloadSettings();
            // Rows are deleted by matching column values, here the Id column.
            DataAccessManager.DeleteData("DataItems", new System.Collections.Generic.Dictionary<string, object> { { "Id", "d" } });

            var read = new DataTable();
            DataAccessManager.ReadData("DataItems", read, null, true, true);
            Assert.Equal(new[] { "a:changed", "c:newer c", "e:value e", "f:value f" },
                read.Rows.Cast<DataRow>().Select(r => r["Id"] + ":" + r["Value"]).OrderBy(v => v));
            // The update replaced c's Updated value as well as its Value.
            Assert.Equal(day.AddDays(1), read.Select("Id = 'c'")[0]["Updated"]);

            // A name with no configured adapter is rejected before any database is touched.
            Assert.Throws<DataAdapterNotFoundException>(() => DataAccessManager.ReadData("Nothing", read));
            // A failed delete, and a failed read inside an operation, reach the caller.
            Scalar(good, "DROP TABLE DataItems");
            // With DataItems dropped, the delete cannot succeed and its exception is not
            // swallowed.
            Assert.ThrowsAny<Exception>(() => DataAccessManager.DeleteData("DataItems", new System.Collections.Generic.Dictionary<string, object> { { "Id", "a" } }));
            using (var operation = DataAccessManager.PrepareUpdate("DataItems", CancellationToken.None))
                Assert.ThrowsAny<Exception>(() => DataAccessManager.ReadData(new DataTable(), null, operation));
            // An Ignored source refuses updates with its own exception type.
            Source.Status = DataSourceStatus.Ignored;
            Assert.Throws<DataSourceIgnoredException>(() => DataAccessManager.UpdateData(again, "DataItems"));
        }

        [Fact]
        public void TheUpToDateCheckMakesTheNewestDatabaseActiveAndBacksOffFromOneThatFails()
        {
            // A copy of the shipped configuration whose up-to-date check is due every second.
            var config = new DataAccessManagerConfig();
            config.ReadXml(Config.FullName);
            foreach (var type in config.DatabaseTypes)
                type["UpToDateCheckSeconds"] = 1;
            config.WriteXml(Path.Combine(Folder, "config.xml"));
            var older = Database("older", 2);
            var newer = Database("newer", 2);
            var failing = Database("failing", 2);
            // Only older and newer get a row, and newer's Updated value is a month later, which is
            // what makes it the newest.
            foreach (var (connectionString, updated) in new[] { (older, new DateTime(2024, 1, 1)), (newer, new DateTime(2024, 2, 1)) })
                Scalar(connectionString, "INSERT INTO DataItems (Id, Value, Updated) VALUES (:Id, :Value, :Updated)",
                    new OracleParameter("Id", "x"), new OracleParameter("Value", "v"), new OracleParameter("Updated", updated));
            WriteSettings("Ok", "older", ("older", older), ("newer", newer), ("failing", failing));
            // This load passes the edited configuration instead of the shipped one, and routes
            // session messages into Session.
            DataAccessManager.LoadSettings(new FileInfo(Path.Combine(Folder, "config.xml")), SettingsFile, Mode.Normal, (key, value) => Session[key] = value);
            Assert.Equal("older", Oracle.ActiveConnString.ID);
            // The path is the first segment of the string with the Data Source= prefix removed, so
            // the failing string's database file disappears.
            File.Delete(failing.Split(';')[0].Substring("Data Source=".Length));
            var failed = Oracle.GetConnStringByID("failing");

            // This read runs the due check. It switches to newer and records a failure for the
            // missing database.
            DataAccessManager.ReadData("DataItems", new DataTable());
            Assert.Equal("newer", Oracle.ActiveConnString.ID);
            Assert.Equal(DatabaseTypeConnStringStatus.Active, Oracle.ActiveConnString.Status);
            // The first failure sets a ten minute delay before that string is tried again.
            Assert.Equal(TimeSpan.FromMinutes(10), failed.FailoverDelay);
            var failedAt = failed.LastFailureDateTime;
            Assert.NotEqual(DateTime.MinValue, failedAt);

            // Inside its delay the failing string is not tried again; once the delay has passed, a
            // new failure doubles it.
            Thread.Sleep(1100);
            DataAccessManager.ReadData("DataItems", new DataTable());
            // An unchanged failure time shows the failing string was skipped while its delay ran.
            Assert.Equal(failedAt, failed.LastFailureDateTime);
            // Moving the last failure an hour back puts it past the ten minute delay. The next
            // check retries it, fails again and doubles the delay to twenty minutes.
            failed.LastFailureDateTime = DateTime.Now.AddHours(-1);
            Thread.Sleep(1100);
            DataAccessManager.ReadData("DataItems", new DataTable());
            Assert.Equal(TimeSpan.FromMinutes(20), failed.FailoverDelay);
            Assert.Equal("newer", Oracle.ActiveConnString.ID);

            // A delete goes to the active database, not to the one the last read used.
            Oracle.SetActiveConnString(Oracle.GetConnStringByID("older"));
            DataAccessManager.DeleteData("DataItems", new System.Collections.Generic.Dictionary<string, object> { { "Id", "x" } });
            Assert.Equal(0m, Scalar(older, "SELECT COUNT(*) FROM DataItems"));
            Assert.Equal(1m, Scalar(newer, "SELECT COUNT(*) FROM DataItems"));
        }
    }
}

using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace DB_Health_Gen.Tests
{
    // Real servers, started by the README's test command, which names them in DBHG_* variables.
    public class ServerTests : InNewFolder
    {
        private static string Setting(string name) =>
            Environment.GetEnvironmentVariable(name) ?? throw new InvalidOperationException($"{name} is not set: run the tests with test.sh");

        // A wrong password first: the message and no row; then the right one: the row, "Success" and OK,
        // with the password kept protected for this user, not in clear.
        private static void AddServer(string engine, string radioButton, string expectedError, string expectedPort, params string[] openedByEngine)
        {
            using (var form = ShownAddServerForm())
            {
                Assert.Equal(openedByEngine, Answer(Find<RadioButton>(form, radioButton).PerformClick));
                Find<TextBox>(form, "serverNameTextBox").Text = Setting($"DBHG_{engine}_HOST");
                Find<TextBox>(form, "textBox_Port").Text = Setting($"DBHG_{engine}_PORT");
                Find<TextBox>(form, "usernameTextBox").Text = Setting($"DBHG_{engine}_USER");
                Find<TextBox>(form, "passwordTextBox").Text = "wrong";
                Assert.Equal(new[] { expectedError }, Answer(Find<Button>(form, "submitButton").PerformClick));
                Assert.Empty(Servers());

                Find<TextBox>(form, "passwordTextBox").Text = Setting($"DBHG_{engine}_PASSWORD");
                Assert.Equal(new[] { "Success" }, Answer(Find<Button>(form, "submitButton").PerformClick));
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
            Assert.Equal(new[] { $"{Setting($"DBHG_{engine}_HOST")}|{Setting($"DBHG_{engine}_USER")}|{expectedPort}" }, Servers());
            var stored = Query("SELECT Password FROM Servers").Single();
            Assert.NotEqual(Setting($"DBHG_{engine}_PASSWORD"), stored);
            Assert.Equal(Setting($"DBHG_{engine}_PASSWORD"), Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser)));
        }

        [Fact]
        public void AddSqlServer_OnOtherPort() =>
            AddServer("MSSQL", "radioButtonSQLServer", "Connection Error", $"SQL Server|{Setting("DBHG_MSSQL_PORT")}");

        [Fact]
        public void AddMySql() =>
            AddServer("MYSQL", "radioButtonMySQL", "Connection Error", $"MySQL|{Setting("DBHG_MYSQL_PORT")}");

        // The login has no database of its own (test.sh creates none): the test connection must go to the chosen one.
        [Fact]
        public void AddPostgreSql_ShowsRequirement_AndSavesDatabase() =>
            AddServer("PG", "radioButtonpostgres", "Error", $"PostgreSQL|{Setting("DBHG_PG_PORT")};Database= postgres", "PostgreSQL Monitoring Requirement");
    }
}

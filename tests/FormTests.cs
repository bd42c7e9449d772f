using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DB_Health_Gen;
using ServerManager;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DB_Health_Gen.Tests
{
    // Each test runs in a folder of its own, where the program's start (ServerManagerForm) made servers.db.
    public abstract class InNewFolder : IDisposable
    {
        /// <summary>
        /// Captured at field initialisation, before the constructor changes directory.
        /// </summary>
        private readonly string oldFolder = Environment.CurrentDirectory;
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        protected InNewFolder()
        {
            Environment.CurrentDirectory = folder;
            // Building the form creates servers.db and its tables, as a program start does.
            // Disposing it closes that connection.
            new ServerManagerForm().Dispose();
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldFolder;
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Searches nested controls, such as those inside panels. Single throws if the name is
        /// missing or appears twice.
        /// </summary>
        protected static T Find<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        // Runs the click; every form it opens (message box or dialog) is closed, and its caption given back.
        protected static List<string> Answer(Action click)
        {
            // Forms already open before the click are left alone.
            var before = Application.OpenForms.Cast<Form>().ToList();
            var opened = new List<Form>();
            // ShowDialog and MessageBox run a nested message loop that still delivers this
            // UI-thread timer's ticks. Without it, click would block until someone closed the
            // dialog.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // Except(opened) keeps a form that is closing but still listed from being
                    // counted twice.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Except(before).Except(opened).ToList())
                    {
                        opened.Add(form);
                        form.Close();
                    }
                };
                timer.Start();
                click();
            }
            return opened.Select(f => f.Text).ToList();
        }

        protected static AddServerForm ShownAddServerForm()
        {
            var connection = new SQLiteConnection("Data Source=servers.db;Version=3;");
            connection.Open();
            var form = new AddServerForm(connection);
            // Show rather than ShowDialog returns control to the test.
            form.Show();
            return form;
        }

        /// <summary>
        /// Password is left out of the compared columns.
        /// </summary>
        protected static List<string> Servers() => Query("SELECT ServerName, Username, DB_Engine_Type, Port FROM Servers");

        // The rows of servers.db that the query gives, their columns joined by '|'.
        protected static List<string> Query(string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=servers.db;Version=3;"))
            using (var command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                var rows = new List<string>();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)));
                return rows;
            }
        }
    }

    public class FormTests : InNewFolder
    {
        [Fact]
        public void Start_CreatesTables_AndOpensBothDialogs()
        {
            using (var main = new ServerManagerForm())
            {
                // The folder's servers.db holds exactly the two tables the start creates.
                Assert.Equal(new[] { "App_Settings", "Servers" }, Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name"));
                main.Show();
                Assert.Equal(new[] { "AddServerForm" }, Answer(Find<Button>(main, "button_AddServer").PerformClick));
                Assert.Equal(new[] { "Application Settings" }, Answer(Find<Button>(main, "button_AppSettings").PerformClick));
            }
        }

        [Fact]
        public void Settings_SavedPath_GetsBackslash_AndShowsOnReopen()
        {
            using (var settings = new App_Settings())
            {
                Assert.Equal("", Find<TextBox>(settings, "folderTextBox").Text);
                settings.Show();
                Find<TextBox>(settings, "folderTextBox").Text = "/srv/reports";
                // Saving appends a backslash, so "/srv/reports" comes back as "/srv/reports\".
                Find<Button>(settings, "button_saveData").PerformClick();
            }
            using (var reopened = new App_Settings())
                Assert.Equal("/srv/reports\\", Find<TextBox>(reopened, "folderTextBox").Text);
        }

        [Fact]
        public void EmptyServerName_IsRefused_AndNothingSaved()
        {
            using (var form = ShownAddServerForm())
            {
                Assert.Equal(new[] { "Error" }, Answer(Find<Button>(form, "submitButton").PerformClick));
                // After the error the dialog stays open for correction.
                Assert.True(form.Visible);
            }
            Assert.Empty(Servers());
        }

        [Fact]
        public void EngineButtons_SetDefaultPorts_AndPostgresShowsDatabase()
        {
            using (var form = ShownAddServerForm())
            {
                Assert.Equal("1433", Find<TextBox>(form, "textBox_Port").Text);
                Find<RadioButton>(form, "radioButtonMySQL").PerformClick();
                Assert.Equal("3306", Find<TextBox>(form, "textBox_Port").Text);
                Assert.False(Find<Panel>(form, "panel_db_property").Visible);

                // Choosing PostgreSQL pops the requirement dialog, which Answer closes.
                Assert.Equal(new[] { "PostgreSQL Monitoring Requirement" }, Answer(Find<RadioButton>(form, "radioButtonpostgres").PerformClick));
                Assert.Equal("5432", Find<TextBox>(form, "textBox_Port").Text);
                Assert.True(Find<Panel>(form, "panel_db_property").Visible);
                Assert.Equal("postgres", Find<TextBox>(form, "textBox_database").Text);

                Find<RadioButton>(form, "radioButtonSQLServer").PerformClick();
                Assert.Equal("1433", Find<TextBox>(form, "textBox_Port").Text);
                Assert.False(Find<Panel>(form, "panel_db_property").Visible);
            }
        }

        [Fact]
        public void Cancel_ClosesDialog_AndNothingSaved()
        {
            // No using block, because Cancel closes the shown form, which disposes it.
            var form = ShownAddServerForm();
            Find<TextBox>(form, "serverNameTextBox").Text = "db1";
            Find<Button>(form, "cancelButton").PerformClick();
            Assert.True(form.IsDisposed);
            Assert.Empty(Servers());
        }
    }
}

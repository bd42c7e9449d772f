using System;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Drawing;
using DB_Health_Gen;

namespace ServerManager
{
    public class ServerManagerForm : Form
    {
        private SQLiteConnection dbConnection;
        private Panel panel1;
        private Button button_AddServer;
        private Button button_AppSettings;

        public ServerManagerForm()
        {
            InitializeComponent();
            // servers.db is a relative path, so it resolves against the current directory. The
            // tests rely on this to get a fresh file in each folder.
            dbConnection = new SQLiteConnection("Data Source=servers.db;Version=3;");
            dbConnection.Open();
            // IF NOT EXISTS lets every start run this on an existing file. UNIQUE on SettingName
            // keeps one value per setting.
            using (SQLiteCommand command = new SQLiteCommand(
                @"
                    CREATE TABLE IF NOT EXISTS Servers (ServerName TEXT, Username TEXT, Password TEXT, DB_Engine_Type TEXT, Port TEXT);
                    CREATE TABLE IF NOT EXISTS App_Settings (SettingName TEXT UNIQUE, SettingValue TEXT);
                ", dbConnection))
            {
                command.ExecuteNonQuery();
            }
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Opens its own connection, so it works without this form. It returns "" when the name is
        /// absent or its value is NULL.
        /// </summary>
        public static string GetSettingValueByKey_FromSQLiteDB(string name)
        {
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=servers.db;Version=3;"))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(
                    "SELECT SettingValue FROM App_Settings WHERE SettingName = @name", connection))
                {
                    command.Parameters.AddWithValue("@name", name);
                    return command.ExecuteScalar()?.ToString() ?? "";
                }
            }
        }

        private void button_AddServer_Click(object sender, EventArgs e)
        {
            // The dialog gets the open shared connection. This form keeps owning it and disposes
            // it in Dispose.
            using (AddServerForm addServerForm = new AddServerForm(dbConnection))
            {
                addServerForm.ShowDialog();
            }
        }

        private void button_AppSettings_Click(object sender, EventArgs e)
        {
            using (App_Settings settingsForm = new App_Settings())
            {
                settingsForm.ShowDialog();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                dbConnection?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panel1 = new Panel();
            this.button_AddServer = new Button();
            this.button_AppSettings = new Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.button_AddServer);
            this.panel1.Controls.Add(this.button_AppSettings);
            this.panel1.Location = new Point(12, 12);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(376, 96);
            this.panel1.TabIndex = 0;
            // 
            // button_AddServer
            // 
            this.button_AddServer.Location = new Point(20, 30);
            this.button_AddServer.Name = "button_AddServer";
            this.button_AddServer.Size = new Size(160, 30);
            this.button_AddServer.TabIndex = 0;
            this.button_AddServer.Text = "Add Server";
            this.button_AddServer.UseVisualStyleBackColor = true;
            this.button_AddServer.Click += new EventHandler(this.button_AddServer_Click);
            // 
            // button_AppSettings
            // 
            this.button_AppSettings.Location = new Point(196, 30);
            this.button_AppSettings.Name = "button_AppSettings";
            this.button_AppSettings.Size = new Size(160, 30);
            this.button_AppSettings.TabIndex = 1;
            this.button_AppSettings.Text = "Application Settings";
            this.button_AppSettings.UseVisualStyleBackColor = true;
            this.button_AppSettings.Click += new EventHandler(this.button_AppSettings_Click);
            // 
            // ServerManagerForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(400, 120);
            this.Controls.Add(this.panel1);
            this.Name = "ServerManagerForm";
            this.Text = "Server Manager";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}

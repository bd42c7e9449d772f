/*
 * Collects connection details for a SQL Server, MySQL or PostgreSQL server and tests them by
 * opening and then closing a real connection. Only after that test does it add the server as a row
 * in the SQLite Servers table that the caller passed in. Choosing an engine radio button runs
 * SetDefaultPortBasedOnDbEngine, which refills the port box and shows the database-name panel only
 * for PostgreSQL. Clicking PostgreSQL also opens a modal requirements dialog. The password is
 * stored DPAPI-encrypted for the current Windows user and Base64-encoded, and on success the form
 * closes with DialogResult.OK.
 */
using MySql.Data.MySqlClient;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Drawing;
using System.Security.Cryptography;
using System.Text;

namespace DB_Health_Gen
{
    public class AddServerForm : Form
    {
        /// <summary>
        /// Supplied by the caller and used as-is for the insert, so it must already be open when
        /// Add Server is pressed; this form never opens or closes it.
        /// </summary>
        private SQLiteConnection dbConnection;
        private IContainer components;
        private Panel panel1;
        private Label label1;
        private RadioButton radioButtonMySQL;
        private RadioButton radioButtonSQLServer;
        private TextBox passwordTextBox;
        private TextBox usernameTextBox;
        private TextBox serverNameTextBox;
        private Label label3;
        private Label label2;
        private Label labelServerName;
        private Button cancelButton;
        private Button submitButton;
        private GroupBox groupBox1;
        private TextBox textBox_Port;
        private Label label4;
        private RadioButton radioButtonpostgres;
        private TextBox textBox_database;
        private Label label_db;
        private Panel panel_db_property;

        public AddServerForm(SQLiteConnection connection)
        {
            InitializeComponent();
            dbConnection = connection;
            FormthemeSettings();
            this.StartPosition = FormStartPosition.CenterScreen;
            // The designer checks the SQL Server button before it attaches the CheckedChanged
            // handler, so no handler runs at startup and the database panel would otherwise start
            // visible next to SQL Server.
            panel_db_property.Visible = false;
        }

        private void SubmitButton_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(serverNameTextBox.Text))
            {
                MessageBox.Show("Server name is required.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string engineType = "";
            bool connectionSuccess = false;

            try
            {
                // Try connecting based on the selected database engine type
                if (radioButtonSQLServer.Checked)
                {
                    engineType = "SQL Server";
                    string connectionString = "";

                    // A blank port or the standard 1433 leaves the port out; any other value goes
                    // after a comma, e.g. server "db01" with port "1500" becomes Server=db01,1500.
                    if (string.IsNullOrWhiteSpace(textBox_Port.Text) || textBox_Port.Text=="1433")
                    {
                        connectionString = new SqlConnectionStringBuilder { ["Server"] = serverNameTextBox.Text, ["User ID"] = usernameTextBox.Text, ["Password"] = passwordTextBox.Text, ["Trusted_Connection"] = false }.ConnectionString;
                    }
                    else
                        connectionString = new SqlConnectionStringBuilder { ["Server"] = $"{serverNameTextBox.Text},{textBox_Port.Text}", ["User ID"] = usernameTextBox.Text, ["Password"] = passwordTextBox.Text, ["Trusted_Connection"] = false }.ConnectionString;

                    // The connection is opened only to test reachability and credentials and is
                    // then disposed at once; a failure throws, which skips the insert below.
                    using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                    {
                        sqlConnection.Open();
                    }
                    connectionSuccess = true;
                }
                else if (radioButtonMySQL.Checked)
                {
                    engineType = "MySQL";
                    // Attempt to connect to MySQL
                    string connectionString = new MySqlConnectionStringBuilder { ["Server"] = serverNameTextBox.Text, ["Port"] = textBox_Port.Text, ["Uid"] = usernameTextBox.Text, ["Pwd"] = passwordTextBox.Text }.ConnectionString;
                    using (MySqlConnection sqlConnection = new MySqlConnection(connectionString))
                    {
                        sqlConnection.Open();
                    }
                    connectionSuccess = true;
                }
                else if (radioButtonpostgres.Checked)
                {
                    engineType = "PostgreSQL";
                    // Only PostgreSQL puts the Database box into its connection string, so the
                    // test connects to that particular database.
                    string connectionString = new Npgsql.NpgsqlConnectionStringBuilder { ["Host"] = serverNameTextBox.Text, ["Port"] = textBox_Port.Text, ["Username"] = usernameTextBox.Text, ["Password"] = passwordTextBox.Text, ["Database"] = textBox_database.Text }.ConnectionString;
                    using (var conn = new Npgsql.NpgsqlConnection(connectionString))
                    {
                        conn.Open();
                    }
                    connectionSuccess = true;
                }
                else
                {
                    MessageBox.Show("Please select a database type (SQL Server or MySQL).", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // The Port column also holds the PostgreSQL database: port 5432 with database
                // postgres is saved as "5432;Database= postgres", including the space after the
                // equals sign. The other engines store the port text alone.
                string port_database = textBox_Port.Text;
                if (radioButtonpostgres.Checked)
                    port_database = port_database + ";Database= "+textBox_database.Text;
                // If connection succeeds, insert into SQLite
                if (connectionSuccess)
                {
                    using (SQLiteCommand command = new SQLiteCommand(
                        "INSERT INTO Servers (ServerName, Username, Password, DB_Engine_Type, Port) VALUES (@name, @username, @password, @server_type, @Port)", dbConnection))
                    {
                        command.Parameters.AddWithValue("@name", serverNameTextBox.Text);
                        command.Parameters.AddWithValue("@username", usernameTextBox.Text);
                        // Encrypted with DPAPI in CurrentUser scope and then Base64-encoded, so
                        // reading it back needs ProtectedData.Unprotect running as the same
                        // Windows user. The connection test above used the plain text.
                        command.Parameters.AddWithValue("@password", Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(passwordTextBox.Text), null, DataProtectionScope.CurrentUser)));
                        command.Parameters.AddWithValue("@server_type", engineType); // Save the database engine type
                        command.Parameters.AddWithValue("@Port", port_database);                       
                        command.ExecuteNonQuery();
                    }

                    MessageBox.Show("Server added successfully.", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // Setting OK lets a caller that used ShowDialog tell an added server apart
                    // from Cancel, which leaves the result at its default.
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }
            catch (SqlException ex)
            {
                MessageBox.Show(
                    $"Cannot connect to the specified SQL Server. Please check the details.\n\n{ex.Message}",
                    "Connection Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            catch (MySqlException ex) // Handle MySQL-specific errors
            {
                MessageBox.Show(
                    $"Cannot connect to the specified MySQL Server. Please check the details.\n\n{ex.Message}",
                    "Connection Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                // PostgreSQL connection errors and SQLite insert failures have no catch of their
                // own and end up here.
                MessageBox.Show($"Error adding server: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs after InitializeComponent, so its colours and font replace the designer values.
        /// Only Buttons placed directly in panel1 are restyled, which here means Add Server and
        /// Cancel.
        /// </summary>
        public void FormthemeSettings()
        {
            // Form background and default font
            this.BackColor = Color.FromArgb(245, 247, 250);  // light gray/white
            this.ForeColor = Color.FromArgb(32, 32, 32);     // dark text
            this.Font = new Font("Segoe UI", 10);            // modern font

            // Apply to existing buttons
            foreach (Control ctrl in panel1.Controls)
            {
                if (ctrl is Button btn)
                {
                    btn.BackColor = Color.FromArgb(0, 120, 215); // vivid blue
                    btn.ForeColor = Color.White;
                    btn.FlatStyle = FlatStyle.Flat;
                    btn.Font = new Font("Segoe UI", 10, FontStyle.Bold);
                }
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void radioButtonSQLServer_CheckedChanged(object sender, EventArgs e)
        {
            // All three engine buttons share this handler. It fires for the button being unchecked
            // and for the one being checked, and the helper reads the current Checked states, so
            // both calls settle on the same port.
            SetDefaultPortBasedOnDbEngine();
        }

        /// <summary>
        /// Switching engines overwrites any port the user typed with that engine's default, so a
        /// custom port has to be entered after the engine is chosen.
        /// </summary>
        private void SetDefaultPortBasedOnDbEngine()
        {
            if (radioButtonSQLServer.Checked)
            {
                panel_db_property.Visible = false;
                textBox_Port.Text = "1433"; // Set default port for SQL Server
            }
            else if (radioButtonMySQL.Checked)
            {
                panel_db_property.Visible = false;
                textBox_Port.Text = "3306"; // Set default port for MySQL
            }
            else if (radioButtonpostgres.Checked)
            {
                textBox_Port.Text = "5432"; // Set default port for PostgreSQL
                panel_db_property.Visible = true;
                // Each time PostgreSQL is chosen, the database box is reset to postgres, replacing
                // any earlier entry.
                textBox_database.Text = "postgres";
            }
       
        }

        private void radioButtonMySQL_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void radioButtonpostgres_Click(object sender, EventArgs e)
        {
            // Runs on Click rather than CheckedChanged, so it appears on every click of the
            // PostgreSQL button, even when that button is already selected; TopMost keeps the
            // dialog above this form.
            Postgres_Monitor_Extn_Requirement requirementForm = new Postgres_Monitor_Extn_Requirement();            
            requirementForm.TopMost = true;
            requirementForm.ShowDialog();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The radio buttons sit inside groupBox1, so they act as one exclusive group. The port box
        /// starts at 1433 to match the pre-checked SQL Server option.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new Panel();
            this.panel_db_property = new Panel();
            this.textBox_database = new TextBox();
            this.label_db = new Label();
            this.textBox_Port = new TextBox();
            this.label4 = new Label();
            this.groupBox1 = new GroupBox();
            this.radioButtonpostgres = new RadioButton();
            this.radioButtonSQLServer = new RadioButton();
            this.radioButtonMySQL = new RadioButton();
            this.cancelButton = new Button();
            this.submitButton = new Button();
            this.label1 = new Label();
            this.passwordTextBox = new TextBox();
            this.usernameTextBox = new TextBox();
            this.serverNameTextBox = new TextBox();
            this.label3 = new Label();
            this.label2 = new Label();
            this.labelServerName = new Label();
            this.panel1.SuspendLayout();
            this.panel_db_property.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel_db_property);
            this.panel1.Controls.Add(this.textBox_Port);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Controls.Add(this.cancelButton);
            this.panel1.Controls.Add(this.submitButton);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.passwordTextBox);
            this.panel1.Controls.Add(this.usernameTextBox);
            this.panel1.Controls.Add(this.serverNameTextBox);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.labelServerName);
            this.panel1.Location = new Point(13, 13);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(775, 425);
            this.panel1.TabIndex = 0;
            // 
            // panel_db_property
            // 
            this.panel_db_property.Controls.Add(this.textBox_database);
            this.panel_db_property.Controls.Add(this.label_db);
            this.panel_db_property.Location = new Point(115, 159);
            this.panel_db_property.Name = "panel_db_property";
            this.panel_db_property.Size = new Size(581, 31);
            this.panel_db_property.TabIndex = 16;
            // 
            // textBox_database
            // 
            this.textBox_database.Location = new Point(92, 3);
            this.textBox_database.Name = "textBox_database";
            this.textBox_database.Size = new Size(486, 22);
            this.textBox_database.TabIndex = 15;
            // 
            // label_db
            // 
            this.label_db.AutoSize = true;
            this.label_db.Location = new Point(19, 3);
            this.label_db.Name = "label_db";
            this.label_db.Size = new Size(69, 17);
            this.label_db.TabIndex = 14;
            this.label_db.Text = "Database";
            // 
            // textBox_Port
            // 
            this.textBox_Port.Location = new Point(556, 77);
            this.textBox_Port.Name = "textBox_Port";
            this.textBox_Port.Size = new Size(137, 22);
            this.textBox_Port.TabIndex = 13;
            this.textBox_Port.Text = "1433";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(519, 80);
            this.label4.Name = "label4";
            this.label4.Size = new Size(34, 17);
            this.label4.TabIndex = 12;
            this.label4.Text = "Port";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioButtonpostgres);
            this.groupBox1.Controls.Add(this.radioButtonSQLServer);
            this.groupBox1.Controls.Add(this.radioButtonMySQL);
            this.groupBox1.Location = new Point(207, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(486, 48);
            this.groupBox1.TabIndex = 11;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Select your Server type";
            // 
            // radioButtonpostgres
            // 
            this.radioButtonpostgres.AutoSize = true;
            this.radioButtonpostgres.Location = new Point(248, 20);
            this.radioButtonpostgres.Name = "radioButtonpostgres";
            this.radioButtonpostgres.Size = new Size(106, 21);
            this.radioButtonpostgres.TabIndex = 8;
            this.radioButtonpostgres.Text = "PostgreSQL";
            this.radioButtonpostgres.UseVisualStyleBackColor = true;
            this.radioButtonpostgres.CheckedChanged += new EventHandler(this.radioButtonSQLServer_CheckedChanged);
            this.radioButtonpostgres.Click += new EventHandler(this.radioButtonpostgres_Click);
            // 
            // radioButtonSQLServer
            // 
            this.radioButtonSQLServer.AutoSize = true;
            this.radioButtonSQLServer.Checked = true;
            this.radioButtonSQLServer.Location = new Point(6, 21);
            this.radioButtonSQLServer.Name = "radioButtonSQLServer";
            this.radioButtonSQLServer.Size = new Size(127, 21);
            this.radioButtonSQLServer.TabIndex = 6;
            this.radioButtonSQLServer.TabStop = true;
            this.radioButtonSQLServer.Text = "MS SQL Server";
            this.radioButtonSQLServer.UseVisualStyleBackColor = true;
            this.radioButtonSQLServer.CheckedChanged += new EventHandler(this.radioButtonSQLServer_CheckedChanged);
            // 
            // radioButtonMySQL
            // 
            this.radioButtonMySQL.AutoSize = true;
            this.radioButtonMySQL.Location = new Point(154, 21);
            this.radioButtonMySQL.Name = "radioButtonMySQL";
            this.radioButtonMySQL.Size = new Size(79, 21);
            this.radioButtonMySQL.TabIndex = 7;
            this.radioButtonMySQL.Text = "MySQL ";
            this.radioButtonMySQL.UseVisualStyleBackColor = true;
            this.radioButtonMySQL.CheckedChanged += new EventHandler(this.radioButtonSQLServer_CheckedChanged);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new Point(455, 201);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(238, 27);
            this.cancelButton.TabIndex = 10;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // submitButton
            // 
            this.submitButton.Location = new Point(207, 201);
            this.submitButton.Name = "submitButton";
            this.submitButton.Size = new Size(233, 30);
            this.submitButton.TabIndex = 9;
            this.submitButton.Text = "Add Server";
            this.submitButton.UseVisualStyleBackColor = true;
            this.submitButton.Click += new EventHandler(this.SubmitButton_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(47, 27);
            this.label1.Name = "label1";
            this.label1.Size = new Size(153, 17);
            this.label1.TabIndex = 8;
            this.label1.Text = "Database Engine Type";
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Location = new Point(207, 133);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new Size(486, 22);
            this.passwordTextBox.TabIndex = 5;
            this.passwordTextBox.UseSystemPasswordChar = true;
            // 
            // usernameTextBox
            // 
            this.usernameTextBox.Location = new Point(207, 105);
            this.usernameTextBox.Name = "usernameTextBox";
            this.usernameTextBox.Size = new Size(486, 22);
            this.usernameTextBox.TabIndex = 4;
            // 
            // serverNameTextBox
            // 
            this.serverNameTextBox.Location = new Point(207, 77);
            this.serverNameTextBox.Name = "serverNameTextBox";
            this.serverNameTextBox.Size = new Size(308, 22);
            this.serverNameTextBox.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(131, 136);
            this.label3.Name = "label3";
            this.label3.Size = new Size(69, 17);
            this.label3.TabIndex = 2;
            this.label3.Text = "Password";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(121, 108);
            this.label2.Name = "label2";
            this.label2.Size = new Size(79, 17);
            this.label2.TabIndex = 1;
            this.label2.Text = "User Name";
            // 
            // labelServerName
            // 
            this.labelServerName.AutoSize = true;
            this.labelServerName.Location = new Point(109, 80);
            this.labelServerName.Name = "labelServerName";
            this.labelServerName.Size = new Size(91, 17);
            this.labelServerName.TabIndex = 0;
            this.labelServerName.Text = "Server Name";
            // 
            // AddServerForm
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 450);
            this.Controls.Add(this.panel1);
            this.Name = "AddServerForm";
            this.Text = "AddServerForm";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel_db_property.ResumeLayout(false);
            this.panel_db_property.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}

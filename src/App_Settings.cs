/*
 * Lets the user choose the folder where Excel reports are saved and stores it as the
 * EXCEL_RPT_PATH entry in the App_Settings table of the SQLite file servers.db. The constructor
 * fills the text box from the stored value, and Browse replaces that text with a folder picked in
 * a dialog. Save adds a trailing backslash and writes the path back.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Drawing;
using static ServerManager.ServerManagerForm;

namespace DB_Health_Gen
{
    public class App_Settings : Form
    {
        private SQLiteConnection dbConnection;
        private IContainer components;
        private Panel panel1;
        private Label label1;
        private FolderBrowserDialog folderBrowserDialog1;
        private TextBox folderTextBox;
        private Button button_browse;
        private Button button_saveData;
        private Label label2;

        public App_Settings()
        {
            InitializeComponent();
            // The lookup resolves through the static using of ServerManagerForm, so the box shows
            // the stored path as soon as the form opens.
            folderTextBox.Text = GetSettingValueByKey_FromSQLiteDB("EXCEL_RPT_PATH");
            FormthemeSettings();
        }

        private void button_browse_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
            {
                folderDialog.Description = "Select a folder or enter path manually in the textbox";
               
                // Cancelling the dialog leaves the text box unchanged.
                if (folderDialog.ShowDialog() == DialogResult.OK)
                {
                    folderTextBox.Text = folderDialog.SelectedPath;
                }
            }
        }

        private void button_saveData_Click(object sender, EventArgs e)
        {
            // Makes the stored path end in a backslash, e.g. C:\Reports becomes C:\Reports\; an
            // empty or blank box is saved unchanged.
            if (!string.IsNullOrWhiteSpace(folderTextBox.Text) && !folderTextBox.Text.EndsWith("\\"))
            {
                folderTextBox.Text += "\\";
            }
            Update_App_Settings(dbConnection, "EXCEL_RPT_PATH",  folderTextBox.Text);
        }

        private static void Update_App_Settings(SQLiteConnection dbConnection, string name, string Value)
        {
            // Swaps the passed connection for a new one to servers.db, a relative path resolved
            // against the process's current directory, and closes it after the write.
            dbConnection = new SQLiteConnection("Data Source=servers.db;Version=3;");
            dbConnection.Open();
            // INSERT OR REPLACE deletes any row that conflicts on a unique key and inserts the new
            // one, so a setting keyed uniquely by SettingName is overwritten instead of
            // duplicated.
            using (SQLiteCommand command = new SQLiteCommand(
            @"
                    INSERT OR REPLACE INTO App_Settings (SettingName, SettingValue)
                    VALUES (@name, @value);
                ", dbConnection))
            {
                command.Parameters.AddWithValue("@name", name);
                command.Parameters.AddWithValue("@value", Value);
                command.ExecuteNonQuery();
            }
            dbConnection.Close();

        }
        public void FormthemeSettings()
        {
            this.BackColor = Color.FromArgb(245, 247, 250);
            this.ForeColor = Color.FromArgb(32, 32, 32);
            this.Font = new Font("Segoe UI", 10);

            foreach (Control ctrl in panel1.Controls)
            {
                if (ctrl is Button btn)
                {
                    btn.FlatStyle = FlatStyle.Flat;
                    btn.FlatAppearance.BorderSize = 0;
                    // Only buttons whose Name contains Generate get the blue bold style;
                    // button_browse and button_saveData don't match, so both get the gray regular
                    // style.
                    btn.BackColor = btn.Name.Contains("Generate") ? Color.FromArgb(0, 120, 215) : Color.FromArgb(230, 230, 230);
                    btn.ForeColor = btn.Name.Contains("Generate") ? Color.White : Color.FromArgb(32, 32, 32);
                    btn.Font = new Font("Segoe UI", 10, btn.Name.Contains("Generate") ? FontStyle.Bold : FontStyle.Regular);
                    btn.Padding = new Padding(10, 6, 10, 6);
                }
            }
            // Set during construction, before the form is shown, which is when StartPosition takes
            // effect.
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panel1 = new Panel();
            this.label2 = new Label();
            this.button_saveData = new Button();
            this.button_browse = new Button();
            this.folderTextBox = new TextBox();
            this.label1 = new Label();
            this.folderBrowserDialog1 = new FolderBrowserDialog();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.button_saveData);
            this.panel1.Controls.Add(this.button_browse);
            this.panel1.Controls.Add(this.folderTextBox);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Location = new Point(9, 10);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(582, 346);
            this.panel1.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(8, 85);
            this.label2.Margin = new Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new Size(192, 15);
            this.label2.TabIndex = 5;
            this.label2.Text = "Email Setting > coming soon in v2";
            // 
            // button_saveData
            // 
            this.button_saveData.Location = new Point(195, 145);
            this.button_saveData.Margin = new Padding(2, 2, 2, 2);
            this.button_saveData.Name = "button_saveData";
            this.button_saveData.Size = new Size(226, 29);
            this.button_saveData.TabIndex = 4;
            this.button_saveData.Text = "Save";
            this.button_saveData.UseVisualStyleBackColor = true;
            this.button_saveData.Click += new EventHandler(this.button_saveData_Click);
            // 
            // button_browse
            // 
            this.button_browse.Location = new Point(426, 44);
            this.button_browse.Margin = new Padding(2, 2, 2, 2);
            this.button_browse.Name = "button_browse";
            this.button_browse.Size = new Size(108, 19);
            this.button_browse.TabIndex = 3;
            this.button_browse.Text = "Browse Directory";
            this.button_browse.UseVisualStyleBackColor = true;
            this.button_browse.Click += new EventHandler(this.button_browse_Click);
            // 
            // folderTextBox
            // 
            this.folderTextBox.Location = new Point(195, 44);
            this.folderTextBox.Margin = new Padding(2, 2, 2, 2);
            this.folderTextBox.Name = "folderTextBox";
            this.folderTextBox.Size = new Size(227, 20);
            this.folderTextBox.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(6, 48);
            this.label1.Margin = new Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(185, 15);
            this.label1.TabIndex = 0;
            this.label1.Text = "Excel Sheet Report Path To save";
            // 
            // App_Settings
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(600, 366);
            this.Controls.Add(this.panel1);
            this.Margin = new Padding(2, 2, 2, 2);
            this.Name = "App_Settings";
            this.Text = "Application Settings";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}

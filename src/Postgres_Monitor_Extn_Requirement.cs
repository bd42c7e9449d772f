using System;
using System.Windows.Forms;
using System.Drawing;

namespace DB_Health_Gen
{
    /// <summary>
    /// Information-only dialog listing the setup PostgreSQL monitoring needs; OK just closes it.
    /// </summary>
    public class Postgres_Monitor_Extn_Requirement : Form
    {
        private Label label1;
        private Button button_ok;

        public Postgres_Monitor_Extn_Requirement()
        {
            InitializeComponent();
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        private void button_ok_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.button_ok = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Size = new Size(476, 130);
            this.label1.TabIndex = 0;
            this.label1.Text = "Monitoring PostgreSQL needs the pg_stat_statements extension:\n\n" +
                "1. In postgresql.conf set  shared_preload_libraries = 'pg_stat_statements'\n" +
                "2. Restart the PostgreSQL server.\n" +
                "3. In the database, run  CREATE EXTENSION pg_stat_statements;";
            // 
            // button_ok
            // 
            this.button_ok.Location = new Point(388, 150);
            this.button_ok.Name = "button_ok";
            this.button_ok.Size = new Size(100, 28);
            this.button_ok.TabIndex = 1;
            this.button_ok.Text = "OK";
            this.button_ok.UseVisualStyleBackColor = true;
            this.button_ok.Click += new EventHandler(this.button_ok_Click);
            // 
            // Postgres_Monitor_Extn_Requirement
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(500, 190);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button_ok);
            this.Name = "Postgres_Monitor_Extn_Requirement";
            this.Text = "PostgreSQL Monitoring Requirement";
            this.ResumeLayout(false);
        }
    }
}

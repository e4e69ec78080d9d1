/*
 * Lays out a two-row form with the license server and license key text boxes, which are public so
 * LicenseDialog can fill and read them directly; the server box is read-only.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Dalroria.Core.Security.Client.Licensing
{
    public class LicenseDialogControl : UserControl
    {
        private IContainer components = null;
        private Label label2;
        private Label label1;
        public TextBox txtLicenseServer;
        public TextBox txtLicenseKey;
        private TableLayoutPanel tableLayoutPanel1;

        public LicenseDialogControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selects the whole read-only server text on each click.
        /// </summary>
        private void txtLicenseServer_MouseClick(object sender, MouseEventArgs e)
        {
            txtLicenseServer.SelectionStart = 0;
            txtLicenseServer.SelectionLength = txtLicenseServer.Text.Length;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The multiline key box fills the 100% second row, taking all the height the auto-sized
        /// first row leaves.
        /// </summary>
        private void InitializeComponent()
        {
            txtLicenseKey = new TextBox();
            txtLicenseServer = new TextBox();
            label2 = new Label();
            label1 = new Label();
            tableLayoutPanel1 = new TableLayoutPanel();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            // 
            // txtLicenseKey
            // 
            txtLicenseKey.Dock = DockStyle.Fill;
            txtLicenseKey.Location = new System.Drawing.Point(134, 40);
            txtLicenseKey.Multiline = true;
            txtLicenseKey.Name = "txtLicenseKey";
            txtLicenseKey.Size = new System.Drawing.Size(445, 239);
            txtLicenseKey.TabIndex = 5;
            // 
            // txtLicenseServer
            // 
            txtLicenseServer.Dock = DockStyle.Fill;
            txtLicenseServer.Location = new System.Drawing.Point(134, 3);
            txtLicenseServer.Name = "txtLicenseServer";
            txtLicenseServer.ReadOnly = true;
            txtLicenseServer.Size = new System.Drawing.Size(445, 31);
            txtLicenseServer.TabIndex = 6;
            txtLicenseServer.MouseClick += txtLicenseServer_MouseClick;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(3, 37);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(103, 25);
            label2.TabIndex = 4;
            label2.Text = "Licenční klíč";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(3, 0);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(125, 25);
            label1.TabIndex = 3;
            label1.Text = "Licenční server";
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(label1, 0, 0);
            tableLayoutPanel1.Controls.Add(txtLicenseKey, 1, 1);
            tableLayoutPanel1.Controls.Add(txtLicenseServer, 1, 0);
            tableLayoutPanel1.Controls.Add(label2, 0, 1);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new System.Drawing.Point(9, 9);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Size = new System.Drawing.Size(582, 282);
            tableLayoutPanel1.TabIndex = 7;
            // 
            // LicenseDialogControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(10F, 25F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tableLayoutPanel1);
            Name = "LicenseDialogControl";
            Padding = new Padding(9);
            Size = new System.Drawing.Size(600, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
        }
    }
}

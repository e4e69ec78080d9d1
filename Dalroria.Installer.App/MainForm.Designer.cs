namespace Dalroria.Installer
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;
        private Dalroria.Core.Security.Client.Licensing.LicensePropertiesControl licenseProperties;
        private System.Windows.Forms.Panel pnlTarget;
        private System.Windows.Forms.Label lblPath;
        public System.Windows.Forms.TextBox txtPath;
        public System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Panel pnlPlatform;
        public System.Windows.Forms.RadioButton rbtX86;
        public System.Windows.Forms.RadioButton rbtX64;
        public System.Windows.Forms.CheckBox chbSkipUpdate;
        public System.Windows.Forms.RichTextBox richTextBox;
        private System.Windows.Forms.Panel pnlButtons;
        public System.Windows.Forms.Button btnRun;
        public System.Windows.Forms.Button btnRenew;
        public System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem mnuOpen;
        private System.Windows.Forms.ToolStripMenuItem mnuDefault;
        private System.Windows.Forms.ToolStripMenuItem mnuCurrent;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            licenseProperties = new Dalroria.Core.Security.Client.Licensing.LicensePropertiesControl();
            pnlTarget = new System.Windows.Forms.Panel();
            lblPath = new System.Windows.Forms.Label();
            txtPath = new System.Windows.Forms.TextBox();
            btnBrowse = new System.Windows.Forms.Button();
            pnlPlatform = new System.Windows.Forms.Panel();
            rbtX86 = new System.Windows.Forms.RadioButton();
            rbtX64 = new System.Windows.Forms.RadioButton();
            chbSkipUpdate = new System.Windows.Forms.CheckBox();
            richTextBox = new System.Windows.Forms.RichTextBox();
            pnlButtons = new System.Windows.Forms.Panel();
            btnRun = new System.Windows.Forms.Button();
            btnRenew = new System.Windows.Forms.Button();
            contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(components);
            mnuOpen = new System.Windows.Forms.ToolStripMenuItem();
            mnuDefault = new System.Windows.Forms.ToolStripMenuItem();
            mnuCurrent = new System.Windows.Forms.ToolStripMenuItem();
            pnlTarget.SuspendLayout();
            pnlPlatform.SuspendLayout();
            pnlButtons.SuspendLayout();
            contextMenuStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // licenseProperties
            // 
            licenseProperties.Dock = DockStyle.Top;
            licenseProperties.Name = "licenseProperties";
            licenseProperties.Size = new Size(640, 150);
            licenseProperties.TabIndex = 0;
            // 
            // pnlTarget
            // 
            pnlTarget.Controls.Add(txtPath);
            pnlTarget.Controls.Add(btnBrowse);
            pnlTarget.Controls.Add(lblPath);
            pnlTarget.Dock = DockStyle.Top;
            pnlTarget.Name = "pnlTarget";
            pnlTarget.Padding = new Padding(9, 4, 9, 4);
            pnlTarget.Size = new Size(640, 32);
            pnlTarget.TabIndex = 1;
            // 
            // lblPath
            // 
            lblPath.Dock = DockStyle.Left;
            lblPath.Name = "lblPath";
            lblPath.Size = new Size(110, 24);
            lblPath.Text = "Cílová složka";
            lblPath.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // txtPath
            // 
            txtPath.ContextMenuStrip = contextMenuStrip1;
            // Mono gives a TextBox a menu of its own (Undo, Cut, Copy...), which opens instead of the strip.
            txtPath.ContextMenu = null;
            txtPath.Dock = DockStyle.Fill;
            txtPath.Name = "txtPath";
            txtPath.ReadOnly = true;
            txtPath.TabIndex = 2;
            // 
            // btnBrowse
            // 
            btnBrowse.Dock = DockStyle.Right;
            btnBrowse.Name = "btnBrowse";
            btnBrowse.Size = new Size(36, 24);
            btnBrowse.TabIndex = 3;
            btnBrowse.Text = "...";
            // 
            // pnlPlatform
            // 
            pnlPlatform.Controls.Add(chbSkipUpdate);
            pnlPlatform.Controls.Add(rbtX64);
            pnlPlatform.Controls.Add(rbtX86);
            pnlPlatform.Dock = DockStyle.Top;
            pnlPlatform.Name = "pnlPlatform";
            pnlPlatform.Padding = new Padding(119, 2, 9, 2);
            pnlPlatform.Size = new Size(640, 28);
            pnlPlatform.TabIndex = 4;
            // 
            // rbtX86
            // 
            rbtX86.Dock = DockStyle.Left;
            rbtX86.Name = "rbtX86";
            rbtX86.Size = new Size(90, 24);
            rbtX86.TabIndex = 5;
            rbtX86.Text = "32 bit";
            // 
            // rbtX64
            // 
            rbtX64.Dock = DockStyle.Left;
            rbtX64.Name = "rbtX64";
            rbtX64.Size = new Size(90, 24);
            rbtX64.TabIndex = 6;
            rbtX64.Text = "64 bit";
            // 
            // chbSkipUpdate
            // 
            chbSkipUpdate.Dock = DockStyle.Right;
            chbSkipUpdate.Name = "chbSkipUpdate";
            chbSkipUpdate.Size = new Size(180, 24);
            chbSkipUpdate.TabIndex = 7;
            chbSkipUpdate.Text = "Bez aktualizace";
            // 
            // richTextBox
            // 
            richTextBox.BorderStyle = BorderStyle.None;
            richTextBox.Dock = DockStyle.Fill;
            richTextBox.Font = new Font("Consolas", 9F, FontStyle.Regular, GraphicsUnit.Point);
            richTextBox.Name = "richTextBox";
            richTextBox.ReadOnly = true;
            richTextBox.TabIndex = 8;
            richTextBox.Text = "";
            // 
            // pnlButtons
            // 
            pnlButtons.Controls.Add(btnRenew);
            pnlButtons.Controls.Add(btnRun);
            pnlButtons.Dock = DockStyle.Bottom;
            pnlButtons.Name = "pnlButtons";
            pnlButtons.Padding = new Padding(9, 6, 9, 6);
            pnlButtons.Size = new Size(640, 48);
            pnlButtons.TabIndex = 9;
            // 
            // btnRun
            // 
            btnRun.Dock = DockStyle.Right;
            btnRun.Name = "btnRun";
            btnRun.Size = new Size(140, 36);
            btnRun.TabIndex = 10;
            btnRun.Text = "Registrace";
            // 
            // btnRenew
            // 
            btnRenew.Dock = DockStyle.Left;
            btnRenew.Name = "btnRenew";
            btnRenew.Size = new Size(140, 36);
            btnRenew.TabIndex = 11;
            btnRenew.Text = "Obnovit licenci";
            // 
            // contextMenuStrip1
            // 
            contextMenuStrip1.Items.AddRange(new ToolStripItem[] { mnuOpen, mnuDefault, mnuCurrent });
            contextMenuStrip1.Name = "contextMenuStrip1";
            // 
            // mnuOpen
            // 
            mnuOpen.Name = "mnuOpen";
            mnuOpen.Tag = "open";
            mnuOpen.Text = "Otevřít složku";
            // 
            // mnuDefault
            // 
            mnuDefault.Name = "mnuDefault";
            mnuDefault.Tag = "default";
            mnuDefault.Text = "Výchozí složka";
            // 
            // mnuCurrent
            // 
            mnuCurrent.Name = "mnuCurrent";
            mnuCurrent.Tag = "current";
            mnuCurrent.Text = "Složka instalátoru";
            // 
            // MainForm
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(640, 480);
            Controls.Add(richTextBox);
            Controls.Add(pnlButtons);
            Controls.Add(pnlPlatform);
            Controls.Add(pnlTarget);
            Controls.Add(licenseProperties);
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            pnlTarget.ResumeLayout(false);
            pnlTarget.PerformLayout();
            pnlPlatform.ResumeLayout(false);
            pnlButtons.ResumeLayout(false);
            contextMenuStrip1.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
    }
}

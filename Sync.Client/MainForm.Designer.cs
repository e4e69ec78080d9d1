namespace Sync.Client
{
    partial class MainForm
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Dalroria.UI.Controls.Panel pnlLeft;
        private Dalroria.UI.Controls.Panel pnlStatusBar;
        private Dalroria.UI.Controls.Themes.ThemeGallery themeGallery;
        private System.Windows.Forms.ImageList imageList;
        public System.Windows.Forms.RichTextBox richTextBox;
        public System.Windows.Forms.TreeView treeView;
        public Dalroria.UI.Controls.ToolBar pnlToolBar;
        public Dalroria.UI.Controls.Panel pnlConsole;
        public Dalroria.UI.Controls.Panel pnlContent;
        public System.Windows.Forms.PropertyGrid propertyGrid;
        private System.Windows.Forms.Label lblElapsedTime;
        public Dalroria.UI.Controls.Button btnStop;
        private System.Windows.Forms.Label label1;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            pnlToolBar = new Dalroria.UI.Controls.ToolBar();
            imageList = new System.Windows.Forms.ImageList(components);
            themeGallery = new Dalroria.UI.Controls.Themes.ThemeGallery(components);
            pnlLeft = new Dalroria.UI.Controls.Panel();
            treeView = new System.Windows.Forms.TreeView();
            pnlStatusBar = new Dalroria.UI.Controls.Panel();
            label1 = new System.Windows.Forms.Label();
            btnStop = new Dalroria.UI.Controls.Button();
            lblElapsedTime = new System.Windows.Forms.Label();
            pnlConsole = new Dalroria.UI.Controls.Panel();
            richTextBox = new System.Windows.Forms.RichTextBox();
            pnlContent = new Dalroria.UI.Controls.Panel();
            propertyGrid = new System.Windows.Forms.PropertyGrid();
            pnlLeft.SuspendLayout();
            pnlStatusBar.SuspendLayout();
            pnlConsole.SuspendLayout();
            pnlContent.SuspendLayout();
            SuspendLayout();
            // 
            // pnlToolBar
            // 
            pnlToolBar.DefaultStyleKey = Dalroria.UI.Controls.Themes.ButtonType.Standard;
            pnlToolBar.Dock = DockStyle.Top;
            pnlToolBar.ImageList = imageList;
            pnlToolBar.Location = new Point(0, 0);
            pnlToolBar.Name = "pnlToolBar";
            pnlToolBar.Padding = new Padding(4);
            pnlToolBar.Size = new Size(1178, 62);
            pnlToolBar.TabIndex = 0;
            pnlToolBar.ThemeGallery = themeGallery;
            // 
            // imageList
            // 
            imageList.ColorDepth = ColorDepth.Depth32Bit;
            imageList.ImageSize = new Size(24, 24);
            imageList.TransparentColor = Color.Transparent;
            // 
            // themeGallery
            // 
            themeGallery.Name = Dalroria.UI.Controls.Themes.ThemeName.MetroOrange;
            themeGallery.Radius = -1;
            // 
            // pnlLeft
            // 
            pnlLeft.BackColor = Color.White;
            pnlLeft.BorderColor = Color.LightGray;
            pnlLeft.Borders = Dalroria.UI.Controls.Common.BorderPositions.Right;
            pnlLeft.BorderSize = 1;
            pnlLeft.Controls.Add(treeView);
            pnlLeft.Dock = DockStyle.Left;
            pnlLeft.DragColor = Color.RoyalBlue;
            pnlLeft.Location = new Point(0, 62);
            pnlLeft.Name = "pnlLeft";
            pnlLeft.Padding = new Padding(0, 0, 4, 0);
            pnlLeft.SizableBorder = Dalroria.UI.Controls.Common.BorderPositions.Right;
            pnlLeft.Size = new Size(300, 638);
            pnlLeft.TabIndex = 1;
            // 
            // treeView
            // 
            treeView.BackColor = Color.White;
            treeView.BorderStyle = BorderStyle.None;
            treeView.Dock = DockStyle.Fill;
            treeView.ImageIndex = 0;
            treeView.ImageList = imageList;
            treeView.Location = new Point(0, 0);
            treeView.Name = "treeView";
            treeView.SelectedImageIndex = 0;
            treeView.ShowRootLines = false;
            treeView.Size = new Size(296, 638);
            treeView.TabIndex = 0;
            treeView.BeforeSelect += treeView_BeforeSelect;
            // 
            // pnlStatusBar
            // 
            pnlStatusBar.BackColor = SystemColors.Control;
            pnlStatusBar.BorderColor = Color.LightGray;
            pnlStatusBar.Borders = Dalroria.UI.Controls.Common.BorderPositions.Top;
            pnlStatusBar.BorderSize = 1;
            pnlStatusBar.Controls.Add(label1);
            pnlStatusBar.Controls.Add(btnStop);
            pnlStatusBar.Controls.Add(lblElapsedTime);
            pnlStatusBar.Dock = DockStyle.Bottom;
            pnlStatusBar.DragColor = Color.RoyalBlue;
            pnlStatusBar.Location = new Point(0, 700);
            pnlStatusBar.Name = "pnlStatusBar";
            pnlStatusBar.SizableBorder = Dalroria.UI.Controls.Common.BorderPositions.None;
            pnlStatusBar.Size = new Size(1178, 44);
            pnlStatusBar.TabIndex = 2;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(13, 10);
            label1.Name = "label1";
            label1.Size = new Size(232, 25);
            label1.TabIndex = 2;
            label1.Text = "© Example Software 2024";
            // 
            // btnStop
            // 
            btnStop.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnStop.ButtonType = Dalroria.UI.Controls.Themes.ButtonType.Danger;
            btnStop.Command = null;
            btnStop.ImageList = imageList;
            btnStop.Location = new Point(1057, 2);
            btnStop.Name = "btnStop";
            btnStop.Radius = -1;
            btnStop.Size = new Size(120, 40);
            btnStop.TabIndex = 1;
            btnStop.Text = "Stop";
            btnStop.TextImageRelation = TextImageRelation.ImageBeforeText;
            btnStop.ThemeGallery = themeGallery;
            btnStop.TransformImageColor = true;
            btnStop.UseVisualStyleBackColor = true;
            // 
            // lblElapsedTime
            // 
            lblElapsedTime.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            lblElapsedTime.Location = new Point(914, 10);
            lblElapsedTime.Name = "lblElapsedTime";
            lblElapsedTime.Size = new Size(127, 25);
            lblElapsedTime.TabIndex = 0;
            lblElapsedTime.Text = "10 s";
            lblElapsedTime.TextAlign = ContentAlignment.MiddleRight;
            // 
            // pnlConsole
            // 
            pnlConsole.BackColor = Color.White;
            pnlConsole.BorderColor = Color.LightGray;
            pnlConsole.Borders = Dalroria.UI.Controls.Common.BorderPositions.Top;
            pnlConsole.BorderSize = 1;
            pnlConsole.Controls.Add(richTextBox);
            pnlConsole.Dock = DockStyle.Bottom;
            pnlConsole.DragColor = Color.RoyalBlue;
            pnlConsole.Location = new Point(300, 500);
            pnlConsole.Name = "pnlConsole";
            pnlConsole.Padding = new Padding(20, 1, 0, 0);
            pnlConsole.SizableBorder = Dalroria.UI.Controls.Common.BorderPositions.Top;
            pnlConsole.Size = new Size(878, 200);
            pnlConsole.TabIndex = 3;
            // 
            // richTextBox
            // 
            richTextBox.BackColor = Color.White;
            richTextBox.BorderStyle = BorderStyle.None;
            richTextBox.Cursor = Cursors.IBeam;
            richTextBox.DetectUrls = false;
            richTextBox.Dock = DockStyle.Fill;
            richTextBox.Font = new Font("Consolas", 9F, FontStyle.Regular, GraphicsUnit.Point);
            richTextBox.Location = new Point(20, 1);
            richTextBox.Name = "richTextBox";
            richTextBox.ReadOnly = true;
            richTextBox.ScrollBars = RichTextBoxScrollBars.Vertical;
            richTextBox.Size = new Size(858, 199);
            richTextBox.TabIndex = 0;
            richTextBox.Text = "";
            // 
            // pnlContent
            // 
            pnlContent.Controls.Add(propertyGrid);
            pnlContent.Dock = DockStyle.Fill;
            pnlContent.Location = new Point(300, 62);
            pnlContent.Name = "pnlContent";
            pnlContent.Size = new Size(878, 438);
            pnlContent.TabIndex = 4;
            pnlContent.VisibleChanged += pnlContent_VisibleChanged;
            // 
            // propertyGrid
            // 
            propertyGrid.HelpVisible = false;
            propertyGrid.Location = new Point(359, 84);
            propertyGrid.Name = "propertyGrid";
            propertyGrid.Size = new Size(482, 282);
            propertyGrid.TabIndex = 0;
            propertyGrid.ToolbarVisible = false;
            propertyGrid.ViewBorderColor = Color.White;
            // 
            // MainForm
            // 
            AutoScaleDimensions = new SizeF(10F, 25F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1178, 744);
            Controls.Add(pnlContent);
            Controls.Add(pnlConsole);
            Controls.Add(pnlLeft);
            Controls.Add(pnlStatusBar);
            Controls.Add(pnlToolBar);
            Name = "MainForm";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Form1";
            pnlLeft.ResumeLayout(false);
            pnlStatusBar.ResumeLayout(false);
            pnlStatusBar.PerformLayout();
            pnlConsole.ResumeLayout(false);
            pnlContent.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

    }
}

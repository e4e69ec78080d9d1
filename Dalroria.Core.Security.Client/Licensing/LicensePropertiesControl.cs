/*
 * Displays a LicenseInfo in read-only text boxes laid out in a four-column grid, with an expand
 * button that collapses everything below the application row. Assigning License copies its fields
 * into the boxes, and toggling the button resizes the rows and then recomputes the control height
 * from the grid.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Dalroria.Core.Security.Licensing;
using Dalroria.UI.Controls;
using Dalroria.UI.Controls.Common;

namespace Dalroria.Core.Security.Client.Licensing
{
    public class LicensePropertiesControl : UserControl
    {
        private LicenseInfo license;
        private IContainer components = null;
        private ExpandButton btnExpand;
        public TextBox txtApplication;
        public TextBox txtProvider;
        public TextBox txtCustomer;
        public TextBox txtExpiration;
        public TextBox txtLicenseId;
        public Label lblLicense;
        public Label lblApplication;
        public Label lblProvider;
        public Label lblCustomer;
        private TableLayoutPanel tableLayoutPanel1;

        public LicensePropertiesControl()
        {
            InitializeComponent();
            foreach (Control control in Controls)
                if (control is TextBox textBox) textBox.Text = "";
        }

        public bool IsExpanded
        {
            get => btnExpand.IsExpanded;
            set => btnExpand.IsExpanded = value;
        }

        /// <summary>
        /// When expanded, rows 1 to 5 become auto-sized; when collapsed, they get an absolute
        /// height of 0, leaving only row 0 with the application box and the button.
        /// </summary>
        private void btnExpand_OnIsExpandedChanged(object sender, BoolEventArg e)
        {
            for (int i = 1; i <= 5; i++)
            {
                if (e.Value)
                    tableLayoutPanel1.RowStyles[i].SizeType = SizeType.AutoSize;
                else
                {
                    tableLayoutPanel1.RowStyles[i].SizeType = SizeType.Absolute;
                    tableLayoutPanel1.RowStyles[i].Height = 0;
                }
                txtLicenseId.Visible = e.Value;
                txtProvider.Visible = e.Value;
                txtCustomer.Visible = e.Value;
                txtExpiration.Visible = e.Value;
            }

            // Adds the grid's top offset twice, as padding above and below; at design size this
            // gives 202 + 2 × 9 = 220.
            Height = tableLayoutPanel1.Height + 2 * tableLayoutPanel1.Top;
            Invalidate();
        }

        public LicenseInfo License
        {
            get => license;

            set
            {
                license = value;
                // A null license or an id of 0 gives empty text; any other id is shown as its
                // number.
                txtLicenseId.Text = (license?.Id ?? 0) == 0 ? "" : $"{license.Id}";
                txtApplication.Text = license?.Application;
                txtProvider.Text = license?.Provider;
                txtCustomer.Text = license?.Customer;
                // A null license or a zero-tick expiration, the default DateTime, gives empty
                // text; otherwise the date uses the culture's short date pattern.
                txtExpiration.Text = (License?.Expiration.Ticks ?? 0) == 0 ? "" : $"{license.Expiration:d}";
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            lblLicense = new Label();
            txtApplication = new TextBox();
            txtProvider = new TextBox();
            txtCustomer = new TextBox();
            txtExpiration = new TextBox();
            txtLicenseId = new TextBox();
            lblApplication = new Label();
            lblProvider = new Label();
            lblCustomer = new Label();
            btnExpand = new ExpandButton();
            tableLayoutPanel1 = new TableLayoutPanel();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            // 
            // lblLicense
            // 
            lblLicense.AutoSize = true;
            lblLicense.Dock = DockStyle.Fill;
            lblLicense.Location = new System.Drawing.Point(3, 37);
            lblLicense.Name = "lblLicense";
            lblLicense.Size = new System.Drawing.Size(112, 37);
            lblLicense.TabIndex = 0;
            lblLicense.Text = "Licence";
            lblLicense.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtApplication
            // 
            txtApplication.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            tableLayoutPanel1.SetColumnSpan(txtApplication, 2);
            txtApplication.Location = new System.Drawing.Point(121, 3);
            txtApplication.Name = "txtApplication";
            txtApplication.ReadOnly = true;
            txtApplication.Size = new System.Drawing.Size(466, 31);
            txtApplication.TabIndex = 1;
            txtApplication.Text = "Clucker 2022";
            // 
            // txtProvider
            // 
            tableLayoutPanel1.SetColumnSpan(txtProvider, 3);
            txtProvider.Dock = DockStyle.Fill;
            txtProvider.Location = new System.Drawing.Point(121, 77);
            txtProvider.Name = "txtProvider";
            txtProvider.ReadOnly = true;
            txtProvider.Size = new System.Drawing.Size(504, 31);
            txtProvider.TabIndex = 1;
            txtProvider.Text = "licensing.example";
            // 
            // txtCustomer
            // 
            tableLayoutPanel1.SetColumnSpan(txtCustomer, 3);
            txtCustomer.Dock = DockStyle.Fill;
            txtCustomer.Location = new System.Drawing.Point(121, 114);
            txtCustomer.Multiline = true;
            txtCustomer.Name = "txtCustomer";
            txtCustomer.ReadOnly = true;
            tableLayoutPanel1.SetRowSpan(txtCustomer, 3);
            txtCustomer.Size = new System.Drawing.Size(504, 85);
            txtCustomer.TabIndex = 1;
            txtCustomer.Text = "Example Farm Ltd\r\nSampletown\r\nJohn Doe";
            // 
            // txtExpiration
            // 
            tableLayoutPanel1.SetColumnSpan(txtExpiration, 2);
            txtExpiration.Dock = DockStyle.Fill;
            txtExpiration.Location = new System.Drawing.Point(357, 40);
            txtExpiration.Name = "txtExpiration";
            txtExpiration.ReadOnly = true;
            txtExpiration.Size = new System.Drawing.Size(268, 31);
            txtExpiration.TabIndex = 1;
            txtExpiration.Text = "31.12.2021";
            // 
            // txtLicenseId
            // 
            txtLicenseId.Dock = DockStyle.Fill;
            txtLicenseId.Location = new System.Drawing.Point(121, 40);
            txtLicenseId.Name = "txtLicenseId";
            txtLicenseId.ReadOnly = true;
            txtLicenseId.Size = new System.Drawing.Size(230, 31);
            txtLicenseId.TabIndex = 1;
            txtLicenseId.Text = "5871";
            // 
            // lblApplication
            // 
            lblApplication.AutoSize = true;
            lblApplication.Dock = DockStyle.Fill;
            lblApplication.Location = new System.Drawing.Point(3, 0);
            lblApplication.Name = "lblApplication";
            lblApplication.Size = new System.Drawing.Size(112, 37);
            lblApplication.TabIndex = 0;
            lblApplication.Text = "Aplikace";
            lblApplication.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblProvider
            // 
            lblProvider.AutoSize = true;
            lblProvider.Dock = DockStyle.Fill;
            lblProvider.Location = new System.Drawing.Point(3, 74);
            lblProvider.Name = "lblProvider";
            lblProvider.Size = new System.Drawing.Size(112, 37);
            lblProvider.TabIndex = 0;
            lblProvider.Text = "Poskytovatel";
            lblProvider.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblCustomer
            // 
            lblCustomer.AutoSize = true;
            lblCustomer.Dock = DockStyle.Fill;
            lblCustomer.Location = new System.Drawing.Point(3, 111);
            lblCustomer.Name = "lblCustomer";
            lblCustomer.Size = new System.Drawing.Size(112, 25);
            lblCustomer.TabIndex = 0;
            lblCustomer.Text = "Zákazník";
            lblCustomer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnExpand
            // 
            btnExpand.ButtonType = Dalroria.UI.Controls.Themes.ButtonType.Normal;
            btnExpand.Command = null;
            btnExpand.Dock = DockStyle.Fill;
            btnExpand.FlatStyle = FlatStyle.Flat;
            btnExpand.IsExpanded = true;
            btnExpand.Location = new System.Drawing.Point(593, 3);
            btnExpand.Name = "btnExpand";
            btnExpand.Radius = -1;
            btnExpand.Size = new System.Drawing.Size(32, 31);
            btnExpand.TabIndex = 3;
            btnExpand.ThemeGallery = null;
            btnExpand.TransformImageColor = false;
            btnExpand.UseVisualStyleBackColor = true;
            btnExpand.OnIsExpandedChanged += btnExpand_OnIsExpandedChanged;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanel1.ColumnCount = 4;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(lblApplication, 0, 0);
            tableLayoutPanel1.Controls.Add(btnExpand, 3, 0);
            tableLayoutPanel1.Controls.Add(lblLicense, 0, 1);
            tableLayoutPanel1.Controls.Add(txtExpiration, 2, 1);
            tableLayoutPanel1.Controls.Add(lblProvider, 0, 2);
            tableLayoutPanel1.Controls.Add(txtCustomer, 1, 3);
            tableLayoutPanel1.Controls.Add(lblCustomer, 0, 3);
            tableLayoutPanel1.Controls.Add(txtApplication, 1, 0);
            tableLayoutPanel1.Controls.Add(txtProvider, 1, 2);
            tableLayoutPanel1.Controls.Add(txtLicenseId, 1, 1);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new System.Drawing.Point(9, 9);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 6;
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.Size = new System.Drawing.Size(628, 202);
            tableLayoutPanel1.TabIndex = 4;
            // 
            // LicensePropertiesControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(10F, 25F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(tableLayoutPanel1);
            Name = "LicensePropertiesControl";
            Padding = new Padding(9);
            Size = new System.Drawing.Size(646, 220);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
        }
    }
}

/*
 * Builds a topmost, centred dialog with no control box: a zoomed picture above a white strip where
 * a config is chosen from a fixed list and confirmed.
 */
using System.ComponentModel;

namespace Sync.Client
{
  public class SplashScreen : Form
  {
    private System.ComponentModel.IContainer components;
    private Label label1;
    /// <summary>
    /// Its DialogResult is OK, so a click closes a form shown with ShowDialog and returns OK.
    /// </summary>
    private Button btnOK;
    public ComboBox cbxConfig;
    public Panel pnlConfig;
    private Panel panel1;

    public SplashScreen()
    {
      InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();

      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(SplashScreen));
      this.pnlConfig = new Panel();
      this.btnOK = new Button();
      this.cbxConfig = new ComboBox();
      this.label1 = new Label();
      this.panel1 = new Panel();
      this.pnlConfig.SuspendLayout();
      this.SuspendLayout();
      // 
      // pnlConfig
      // 
      this.pnlConfig.BackColor = Color.White;
      this.pnlConfig.Controls.Add(this.btnOK);
      this.pnlConfig.Controls.Add(this.cbxConfig);
      this.pnlConfig.Controls.Add(this.label1);
      this.pnlConfig.Location = new Point(0, 382);
      this.pnlConfig.Name = "pnlConfig";
      this.pnlConfig.Size = new Size(441, 50);
      this.pnlConfig.TabIndex = 0;
      // 
      // btnOK
      // 
      this.btnOK.BackColor = Color.FromArgb(80, 200, 250);
      this.btnOK.DialogResult = DialogResult.OK;
      this.btnOK.Font = new Font("Segoe UI", 8F, FontStyle.Bold, GraphicsUnit.Point);
      this.btnOK.Location = new Point(337, 3);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new Size(75, 36);
      this.btnOK.TabIndex = 2;
      this.btnOK.Text = "OK";
      this.btnOK.UseVisualStyleBackColor = false;
      // 
      // cbxConfig
      // 
      this.cbxConfig.DropDownStyle = ComboBoxStyle.DropDownList;
      this.cbxConfig.FormattingEnabled = true;
      this.cbxConfig.Location = new Point(131, 3);
      this.cbxConfig.Name = "cbxConfig";
      this.cbxConfig.Size = new Size(200, 33);
      this.cbxConfig.TabIndex = 1;
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.ForeColor = Color.FromArgb(125, 125, 125);
      this.label1.Location = new Point(12, 6);
      this.label1.Name = "label1";
      this.label1.Size = new Size(113, 25);
      this.label1.TabIndex = 0;
      this.label1.Text = "Select config";
      // 
      // panel1
      // 
      this.panel1.BackgroundImage = ((Image)(resources.GetObject("panel1.BackgroundImage")));
      this.panel1.BackgroundImageLayout = ImageLayout.Zoom;
      this.panel1.Location = new Point(75, 25);
      this.panel1.Name = "panel1";
      this.panel1.Size = new Size(300, 300);
      this.panel1.TabIndex = 1;
      // 
      // SplashScreen
      // 
      this.AutoScaleDimensions = new SizeF(10F, 25F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.BackColor = Color.White;
      this.BackgroundImageLayout = ImageLayout.Zoom;
      this.ClientSize = new Size(440, 440);
      this.ControlBox = false;
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.pnlConfig);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.Name = "SplashScreen";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterScreen;
      this.TopMost = true;
      this.pnlConfig.ResumeLayout(false);
      this.pnlConfig.PerformLayout();
      this.ResumeLayout(false);
    }

    #endregion
  }
}

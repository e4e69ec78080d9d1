/*
 * The dialog that ModalDialog fills: its content goes into pnlContent; OK asks Validator and a
 * non-empty message is shown under the content and keeps the dialog open.
 */
namespace Dalroria.UI.App;

public class ModalDialogForm : Form
{
    public readonly System.Windows.Forms.Panel pnlContent;
    public readonly System.Windows.Forms.Label lblMessage;
    public readonly System.Windows.Forms.Button btnOk;
    public readonly System.Windows.Forms.Button btnCancel;

    public ModalDialogForm()
    {
        pnlContent = new System.Windows.Forms.Panel { Dock = DockStyle.Fill };
        lblMessage = new System.Windows.Forms.Label { Dock = DockStyle.Fill, ForeColor = Color.Red, TextAlign = ContentAlignment.MiddleLeft };
        btnOk = new System.Windows.Forms.Button { Text = "OK", Dock = DockStyle.Right, Width = 90 };
        // Cancel closes the dialog through its own DialogResult; OK has none, so only BtnOk_Click
        // can close the dialog with OK.
        btnCancel = new System.Windows.Forms.Button { Text = "Zrušit", Dock = DockStyle.Right, Width = 90, DialogResult = DialogResult.Cancel };
        var buttons = new System.Windows.Forms.Panel { Dock = DockStyle.Bottom, Height = 36, Padding = new Padding(6) };
        // Docked controls are laid out starting from the last one added: Cancel takes the right
        // edge, OK sits to its left and the message fills the rest.
        buttons.Controls.AddRange(new Control[] { lblMessage, btnOk, btnCancel });
        Controls.Add(pnlContent);
        // Because the button strip is added after pnlContent, it is docked first, and the fill
        // panel gets the space above it.
        Controls.Add(buttons);

        btnOk.Click += BtnOk_Click;
        AcceptButton = btnOk;
        CancelButton = btnCancel;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        ShowInTaskbar = false;
    }

    public Func<string> Validator { get; set; }

    public new Size ClientSize
    {
        get => base.ClientSize;
        // The 36 pixels are the button strip's height, so callers give the content size: 400×200
        // becomes a 400×236 client area.
        set => base.ClientSize = new Size(value.Width, value.Height + 36);
    }

    private void BtnOk_Click(object sender, EventArgs e)
    {
        var message = Validator?.Invoke();
        // The text is written even when empty, which clears a message left by an earlier failed
        // attempt; with no Validator the dialog closes at once.
        lblMessage.Text = message ?? string.Empty;
        if (string.IsNullOrEmpty(message))
        {
            DialogResult = DialogResult.OK;
        }
    }
}

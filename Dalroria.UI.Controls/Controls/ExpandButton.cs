/*
 * A button that toggles IsExpanded on click and reports each change through OnIsExpandedChanged.
 */
using Dalroria.UI.Controls.Common;

namespace Dalroria.UI.Controls;

public class ExpandButton : Button
{
    private bool isExpanded;

    public ExpandButton()
    {
        Text = "▲";
    }

    public event EventHandler<BoolEventArg> OnIsExpandedChanged;

    public bool IsExpanded
    {
        get => isExpanded;
        set
        {
            // Setting the current value again changes nothing and raises no event.
            if (isExpanded == value) return;
            isExpanded = value;
            Text = value ? "▲" : "▼";
            OnIsExpandedChanged?.Invoke(this, new BoolEventArg(value));
        }
    }

    protected override void OnClick(EventArgs e)
    {
        // The state flips before base.OnClick, so Click handlers and the Command see the new
        // value.
        IsExpanded = !IsExpanded;
        base.OnClick(e);
    }
}

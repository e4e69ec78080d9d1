/*
 * A colour theme loaded from JSON, holding button styles keyed by button type plus the toolbar
 * style. GetButtonStyle returns the style for the type, otherwise the first stored style,
 * otherwise ButtonStyle.Default.
 */
using System.Linq;

namespace Dalroria.UI.Controls.Themes;

public class Theme
{
    public ThemeName Name { get; set; }
    public string Description { get; set; }
    public Dictionary<ButtonType, ButtonStyle> ButtonStyles { get; set; }
    public ButtonStyle GetButtonStyle(ButtonType type)
    {
        if (ButtonStyles.ContainsKey(type))
        {
            return ButtonStyles[type];
        }
        else if (ButtonStyles.Count > 0)
        {
            return ButtonStyles.Values.First();
        }

        return ButtonStyle.Default;
    }
    public ToolBarStyle ToolBarStyle { get; set; }
}

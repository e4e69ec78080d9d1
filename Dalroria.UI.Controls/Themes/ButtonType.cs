/*
 * Style names that a menu button can carry through its ButtonType property.
 */
namespace Dalroria.UI.Controls.Themes;

public enum ButtonType
{
    Primary,
    Secondary,
    Success,
    Danger,
    Warning,
    Info,
    Light,
    Dark,
    Link,
    Standard,
    Normal
}

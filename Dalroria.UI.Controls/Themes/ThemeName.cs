/*
 * Theme names, from White through MetroOrange, including a Custom entry.
 */
namespace Dalroria.UI.Controls.Themes;

public enum ThemeName
{
    White,
    Silver,
    Dark,
    Black,
    Green,
    Blue,
    Orange,
    Custom,
    MetroOrange
}

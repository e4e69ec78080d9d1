/*
 * Common base for views. The constructor builds the tree node a view is registered under from its
 * text and image key, using the normal image when no selected image is given. It also starts empty
 * Menu and UsedControls lists for subclasses to fill. The IView menu is exposed through an
 * explicit member that returns the same list.
 */
using Dalroria.UI.Controls.MenuItems;

namespace Dalroria.UI.Controls.Views;

/// <summary>
/// Базовый класс для класса представителей. 
/// </summary>
public abstract class ViewBase : IView
{
    protected ViewBase(string name, string imageKey, string selectedImageKey = null)
    {
        Node = new TreeNode()
        {
            Text = name,
            ImageKey = imageKey,
            SelectedImageKey = selectedImageKey ?? imageKey
        };
        Menu = new List<MenuItem>();
        UsedControls = new List<Control>();
    }

    /// <inheritdoc/>
    public TreeNode Node { get; }

    /// <inheritdoc/>
    public TreeNode ActiveNode { get; set; }

    /// <inheritdoc/>
    public ViewManager Manager { get; set; }

    /// <inheritdoc/>
    public virtual List<MenuItem> Menu { get; }

    IEnumerable<MenuItem> IView.Menu => Menu;

    /// <inheritdoc/>
    public List<Control> UsedControls { get; }

    /// <inheritdoc/>
    public abstract void Activate(object parameter);

    /// <inheritdoc/>
    public abstract void Deactivate();

    /// <inheritdoc/>
    public abstract Control Control { get; }
}

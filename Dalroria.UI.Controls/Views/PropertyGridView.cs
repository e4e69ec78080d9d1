/*
 * Wraps a caller-supplied PropertyGrid as a view's content. The edited object is bound in the
 * constructor, so activation and deactivation need to do nothing, and Control returns the same
 * grid every time.
 */
namespace Dalroria.UI.Controls.Views;

/// <summary>
/// Класс представления, используемый для представления PropertyGrid.
/// </summary>
public class PropertyGridView : ViewBase
{
    public PropertyGridView(string name, string imageKey, object selectedObject, PropertyGrid propertyGrid)
        : base(name, imageKey)
    {
        PropertyGrid = propertyGrid;
        propertyGrid.SelectedObject = selectedObject;
    }

    /// <summary>
    /// Получает <see cref="PropertyGrid"/>, который представлен классом.
    /// </summary>
    public PropertyGrid PropertyGrid { get; }

    public override void Activate(object parameter)
    {
    }

    public override void Deactivate()
    {
    }

    public override Control Control => PropertyGrid;
}

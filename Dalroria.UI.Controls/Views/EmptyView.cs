/*
 * A view with no content of its own: activation and deactivation do nothing and it supplies no
 * control, so only its tree node, menu and used controls take effect.
 */
namespace Dalroria.UI.Controls.Views;

/// <summary>
/// Класс представления, используемый для представления, где отсутствуют какие-либо элементы управления.
/// </summary>
public class EmptyView : ViewBase
{
    public EmptyView(string name, string imageKey, string selectedImageKey = null)
        : base(name, imageKey, selectedImageKey)
    {
    }

    public override void Activate(object parameter)
    {
    }

    public override void Deactivate()
    {
    }

    public override Control Control => null;
}

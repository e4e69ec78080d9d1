/*
 * Links a TreeView to a set of views so that selecting a node shows the view that owns it. Each
 * registered view maps its own node to itself. On selection, the manager walks up from the chosen
 * node to the nearest registered ancestor and activates that view, passing the chosen node's Tag
 * as the parameter. Activation records the active view and parameter, shows its menu on the
 * toolbar and its control in the content panel, and makes each managed control visible only if the
 * view lists it as used. Activating from code also moves the tree selection, with events
 * suppressed.
 */
using Dalroria.UI.Controls.Helpers;

namespace Dalroria.UI.Controls.Views;

/// <summary>
/// Провайдер представлений. Отвечает за их активацию (показ) и деактивацию (скрытие) выбранного представления.
/// </summary>
public class ViewManager
{
    /// <summary>
    /// Set while the manager itself changes TreeView.SelectedNode, so the AfterSelect event this
    /// raises does not run activation again.
    /// </summary>
    private bool stopEvents = false;

    public ViewManager(TreeView treeView, ToolBar toolBar, Panel contentPanel, params Control[] managedControls)
    {
        TreeView = treeView;
        ToolBar = toolBar;
        ContentPanel = contentPanel;
        ManagedControls = new List<Control>(managedControls);
        Views = new Dictionary<TreeNode, IView>();
        treeView.AfterSelect += TreeView_AfterSelect;
    }

    /// <summary>
    /// Получает объект <see cref="System.Windows.Forms.TreeView"/> для отображения номенклатуры.
    /// </summary>
    public TreeView TreeView { get; }

    /// <summary>
    /// Получает объект <see cref="ToolBar"/> для отображения контекстного меню.
    /// </summary>
    public ToolBar ToolBar { get; }

    /// <summary>
    /// Получает или устанавливает объект <see cref="System.Windows.Forms.Panel"/> для вывода контента.
    /// </summary>
    public Panel ContentPanel { get; set; }

    /// <summary>
    /// Возвращает список объектов <see cref="Control"/>, управляемые представления.
    /// </summary>
    public List<Control> ManagedControls { get; }

    /// <summary>
    /// Список представлений <see cref="IView"/>.
    /// </summary>
    public Dictionary<TreeNode, IView> Views { get; }

    /// <summary>
    /// Получает текущее активное представление.
    /// </summary>
    public IView ActiveView { get; private set; }

    public object ActiveParameter { get; private set; }

    /// <summary>
    /// Регистрация нового представления.
    /// </summary>
    /// <param name="parent">Контрол, к которому привязывается новое представление (корневая номенклатура).</param>
    /// <param name="view">Представление для регистрации.</param>
    public void RegisterView(TreeView parent, IView view)
    {
        RegisterView(parent.Nodes, view);
    }

    /// <summary>
    /// Регистрация нового представления.
    /// </summary>
    /// <param name="parent">Представление, к которому привязывается новое представление.</param>
    /// <param name="view">Представление для регистрации.</param>
    public void RegisterView(TreeNode parent, IView view)
    {
        RegisterView(parent.Nodes, view);
    }

    /// <summary>
    /// Активировать представление повторно.
    /// </summary>
    public void Refresh()
    {
        // Bypasses the already-active check, so the current view is activated again with its last
        // parameter even though nothing changed.
        ActivateViewInternal(ActiveView, ActiveParameter);
    }

    // Привязка представления в список контролов.
    private void RegisterView(TreeNodeCollection parent, IView view)
    {
        var node = view.Node;
        parent.Add(node);
        // Registering the same node twice throws here, since Dictionary.Add rejects duplicate
        // keys.
        Views.Add(node, view);
        view.Manager = this;
    }

    // Получение события в TreeView на выделение контрола.
    private void TreeView_AfterSelect(object sender, TreeViewEventArgs e)
    {
        if (stopEvents) return;

        // Подъем по иерархии, начиная с текущего контрола, пока не будет найден контрол представления.
        var node = e.Node;
        // The parameter comes from the clicked node even when an ancestor's view is the one
        // activated.
        var parameter = node.Tag;

        for (; node != null; node = node.Parent)
        {
            if (Views.ContainsKey(node))
            {
                // No selection sync is passed because the tree already shows the clicked node.
                // ActiveNode is stored afterwards, so activating this view from code later
                // reselects the same child node.
                ActivateView(Views[node], parameter, null);
                Views[node].ActiveNode = e.Node;
                return;
            }
        }

        // A node outside every view deactivates and clears the active view and resets the toolbar,
        // the content panel and the managed controls.
        DeactivateView(ActiveView);
        ActiveView = null;
    }

    public void ActivateView(IView view, object parameter = null)
    {
        ActivateView(view, parameter, SynchonizeSelectedNode);
    }

    private void ActivateView(IView view, object parameter, Action<IView> beforeActivate)
    {
        // The same view with the same parameter reference does nothing. Parameters are compared by
        // reference, so two equal boxed values count as different.
        if (IsAlreadyActive(view, parameter)) return;

        // Switching within the same view to a new parameter skips Deactivate and only activates
        // the view again.
        if (IsDifferent(view))
        {
            DeactivateView(ActiveView);
        }

        beforeActivate?.Invoke(view);

        // Активируем представление
        ActivateViewInternal(view, parameter);
    }

    private bool IsAlreadyActive(IView view, object parameter)
    {
        if (view == ActiveView)
        {
            if (parameter == null && ActiveParameter == null)
            {
                return true;
            }

            if (parameter == ActiveParameter)
            {
                return true;
            }
        }

        return false;
    }

    private bool IsDifferent(IView view)
    {
        return view != ActiveView;
    }

    // Согласование выбранной ноды с активным представлением.
    private void SynchonizeSelectedNode(IView view)
    {
        // Prefers the child node last selected in this view, and otherwise the view's own node.
        var node = view.ActiveNode ?? view.Node;
        if (node != this.TreeView.SelectedNode)
        {
            stopEvents = true;
            this.TreeView.SelectedNode = node;
            stopEvents = false;
        }
    }

    private void ActivateViewInternal(IView view, object parameter)
    {
        // State is stored before the null check, so activating null only clears ActiveView and
        // ActiveParameter.
        ActiveView = view;
        ActiveParameter = parameter;
        if (view == null) return;
        view.Activate(parameter);
        ToolBar.Show(view.Menu);
        PanelHelper.Show(ContentPanel, view.Control);
        foreach (var control in ManagedControls)
        {
            control.Visible = view.UsedControls.Contains(control);
        }
    }

    private void DeactivateView(IView view)
    {
        view?.Deactivate();
        ToolBar.Clear();
        PanelHelper.Clear(ContentPanel);
        foreach (var control in ManagedControls)
        {
            control.Visible = true;
        }
    }
}

// Dalroria.UI.Controls example: a themed toolbar with a theme drop-down, theme save and load,
// a BrowsableList in a PropertyGrid behind a ViewManager, and a ConsoleWriter.
using Dalroria.Core.Base.Types;
using Dalroria.UI.Controls;
using Dalroria.UI.Controls.PropertyGridTools;
using Dalroria.UI.Controls.RichTextBox;
using Dalroria.UI.Controls.Themes;
using Dalroria.UI.Controls.Views;
using ToolBar = Dalroria.UI.Controls.ToolBar;
using MenuButton = Dalroria.UI.Controls.MenuItems.Button;

var form = new Form { Text = "Dalroria.UI.Controls", ClientSize = new Size(900, 560) };
var gallery = new ThemeGallery();
var toolBar = new ToolBar { Dock = DockStyle.Top, Height = 44, Padding = new Padding(4), ThemeGallery = gallery, DefaultStyleKey = ButtonType.Standard };
var tree = new TreeView { Dock = DockStyle.Left, Width = 200 };
var content = new Dalroria.UI.Controls.Panel { Dock = DockStyle.Fill };
var console = new RichTextBox { Dock = DockStyle.Bottom, Height = 160 };
// Controls added later are docked first. The toolbar therefore takes the top, the tree the left
// side below it and the console the bottom, and the Fill panel, added first, gets the space that
// is left.
form.Controls.AddRange(new Control[] { content, console, tree, toolBar });

var writer = new ConsoleWriter(console, 200);
var themeFile = Path.Combine(Path.GetTempPath(), "theme.json");
// The same list instance is the grid's SelectedObject and the view's object, so both work on one
// set of points.
var items = new BrowsableList<Point> { new Point(1, 2), new Point(3, 4) };
var grid = new PropertyGrid { SelectedObject = items };

var manager = new ViewManager(tree, toolBar, content, console);
var listView = new PropertyGridView("Seznam", null, items, grid);
listView.UsedControls.Add(console);
listView.Menu.Add(new MenuButton { Text = "Uložit motiv", Command = new Command(_ => { gallery.SaveAs(themeFile); writer.Write($"Motiv uložen: {themeFile}", Color.Green); writer.NewLine(); }) });
listView.Menu.Add(new MenuButton { Text = "Načíst motiv", Command = new Command(_ => { gallery.LoadFile(themeFile); writer.Write($"Načten motiv {gallery.Theme.Description} ({gallery.Name})", Color.Blue, FontStyle.Bold); writer.NewLine(); manager.Refresh(); }) });
toolBar.FixedItems.Add(new Dalroria.UI.Controls.MenuItems.DropDown
{
    Items = new[] { ThemeName.Dark, ThemeName.Blue, ThemeName.Green, ThemeName.Orange }.Select(t => t.ToString()).ToList(),
    Command = new Command(name => { gallery.Name = (ThemeName)Enum.Parse(typeof(ThemeName), (string)name); writer.Write($"Motiv {name}"); writer.NewLine(); })
});
toolBar.FixedItems.Add(new Dalroria.UI.Controls.MenuItems.Separator());
// Both views are registered against the same tree.
manager.RegisterView(tree, listView);
manager.RegisterView(tree, new EmptyView("Prázdný pohled", null));

// The list view is activated only after the form has been shown.
form.Shown += (_, _) => manager.ActivateView(listView);
Application.Run(form);

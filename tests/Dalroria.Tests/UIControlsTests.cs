/*
 * Drives the WinForms controls on real, shown forms. It covers ToolBar layout and disposal across
 * repeated Show calls, DropDown commands, and ViewManager switching views as tree nodes are
 * selected. It also covers ThemeGallery themes and its file round trip, ConsoleWriter formatting
 * and trimming, property-grid list descriptors, and the colour, rectangle and DPI helpers. Layout
 * expectations pass through DpiScale with the current screen DPI, so they hold at any scaling. All
 * tests share the UI collection, so xUnit runs them one after another.
 */
using System.ComponentModel;
using System.Text.Json;
using Dalroria.Core.Base.Types;
using Dalroria.UI.Controls;
using Dalroria.UI.Controls.Helpers;
using Dalroria.UI.Controls.PropertyGridTools;
using Dalroria.UI.Controls.RichTextBox;
using Dalroria.UI.Controls.Themes;
using Dalroria.UI.Controls.Views;
using Xunit;
using Items = Dalroria.UI.Controls.MenuItems;
using ToolBar = Dalroria.UI.Controls.ToolBar;

namespace Dalroria.Tests;

[Collection("UI")]
public class UIControlsTests
{
    /// <summary>
    /// The bar is 400 by 40 with 4 of padding, so its content height is 40 minus 8 scaled. It is
    /// parented to the form before the form is shown.
    /// </summary>
    private static ToolBar CreateToolBar(Form form)
    {
        var toolBar = new ToolBar { Width = 400, Height = 40, Padding = new Padding(4), ThemeGallery = new ThemeGallery(), DefaultStyleKey = ButtonType.Standard };
        form.Controls.Add(toolBar);
        return toolBar;
    }

    [Fact]
    public void ToolBarLaysOutFixedAndViewItemsFromBothSides()
    {
        using var form = new Form();
        var toolBar = CreateToolBar(form);
        form.Show();
        var clicked = 0;
        var scale = MonoCompat.ScreenDpi;
        // The fixed button carries only an image key, a tooltip and a command, and it is laid out
        // first on the left.
        toolBar.FixedItems.Add(new Items.Button { ImageKey = "x", ToolTip = "Pevné", Command = new Command(_ => clicked++) });

        // The placeholder only reserves width and the hidden button produces no control. The label
        // and separator are laid out from the right edge. Together with the fixed button this
        // leaves four controls.
        MenuItem[] menu = [new Items.Placeholder { Width = 10 }, new Items.Button { Text = "B", Width = 50 }, new Items.Button { Text = "Skrytý", Visible = false },
            new Items.Label { Text = "Popis", Aligment = Items.ItemAligment.Right }, new Items.Separator { Aligment = Items.ItemAligment.Right }];
        toolBar.Show(menu);
        var first = toolBar.Controls.Cast<Control>().ToList();
        toolBar.Show(menu);
        // Showing the same menu again disposes every control made by the first call.
        Assert.All(first, c => Assert.True(c.IsDisposed));

        var controls = toolBar.Controls.Cast<Control>().ToList();
        Assert.Equal(4, controls.Count);
        var pad = 4.DpiScale(scale);
        var height = 40 - 8.DpiScale(scale);
        var fixedButton = Assert.IsType<Dalroria.UI.Controls.Button>(controls[0]);
        // The fixed button is square: it sits at the padding and its width equals the content
        // height. At 96 DPI it is left 4, width 32 and height 32.
        Assert.Equal(new Rectangle(pad, height, height, 0), new Rectangle(fixedButton.Left, fixedButton.Width, fixedButton.Height, 0));
        // B follows the fixed button, a padding gap and the placeholder's 10. At 96 DPI that is
        // 4+32+4+10 = 50.
        Assert.Equal(pad + height + pad + 10.DpiScale(scale), controls[1].Left);
        Assert.Equal(50.DpiScale(scale), controls[1].Width);
        var label = Assert.IsType<System.Windows.Forms.Label>(controls[2]);
        // The right-aligned label ends at the right padding (396 at 96 DPI), and the separator
        // ends one padding gap to its left.
        Assert.Equal(400 - pad, label.Right);
        // The label may be one pixel short of the content height, with its padding split evenly
        // above and below.
        Assert.InRange(label.Height, height - 1, height);
        Assert.Equal(label.Padding.Top, label.Padding.Bottom);
        Assert.IsType<Separator>(controls[3]);
        Assert.Equal(label.Left - pad, controls[3].Right);
        Assert.All(controls, c => Assert.Equal(pad, c.Top));
        // The tooltip component is private, so reflection reads it to check the text given to the
        // fixed button.
        var toolTip = (ToolTip)typeof(ToolBar).GetField("toolTip", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(toolBar);
        Assert.Equal("Pevné", toolTip.GetToolTip(fixedButton));

        fixedButton.PerformClick();
        Assert.Equal(1, clicked);
    }

    [Fact]
    public void ToolBarDropDownRunsItsCommandOnlyWhenTheUserPicks()
    {
        using var form = new Form();
        var toolBar = CreateToolBar(form);
        form.Show();
        var picked = new List<object>();
        // The command receives the selected item itself.
        var item = new Items.DropDown { Items = ["Dark", "Blue"], Command = new Command(picked.Add) };
        toolBar.Show(item);
        toolBar.Show(item);
        // After the second Show, Controls[0] is the dropdown made by that call.
        var dropDown = Assert.IsType<DropDown>(toolBar.Controls[0]);
        // Setting SelectedIndex in code does not run the command.
        dropDown.SelectedIndex = 1;
        Assert.Empty(picked);

        // OnSelectionChangeCommitted is protected, so reflection raises it as a user pick would.
        // The command then gets "Blue".
        typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(dropDown, [EventArgs.Empty]);
        Assert.Equal(new object[] { "Blue" }, picked);
    }

    /// <summary>
    /// Counts Deactivate calls, so the test can see each time the manager leaves this view.
    /// </summary>
    private class CountedView(PropertyGrid grid) : PropertyGridView("První", null, new object(), grid)
    {
        public int Deactivated;
        public override void Deactivate() => Deactivated++;
    }

    [Fact]
    public void ViewManagerActivatesTheOwningViewOfTheSelectedNode()
    {
        using var form = new Form();
        var tree = new TreeView();
        var content = new Dalroria.UI.Controls.Panel();
        var console = new System.Windows.Forms.RichTextBox();
        var toolBar = CreateToolBar(form);
        form.Controls.AddRange(new Control[] { tree, content, console });
        form.Show();
        var manager = new ViewManager(tree, toolBar, content, console);
        var grid = new PropertyGrid();
        var first = new CountedView(grid);
        first.Menu.Add(new Items.Button { Text = "Akce" });
        first.UsedControls.Add(console);
        var second = new EmptyView("Druhý", null);
        manager.RegisterView(tree, first);
        manager.RegisterView(tree, second);
        // The child tagged "param" belongs to the first view's node, while "Mimo" sits outside
        // every view's node.
        var child = first.Node.Nodes.Add("Dítě");
        child.Tag = "param";
        var outside = tree.Nodes.Add("Mimo");

        // Selecting the child activates its owning view and makes its Tag the active parameter. It
        // puts the view's one menu button on the toolbar, places the grid in the content panel,
        // and shows the console listed in UsedControls.
        tree.SelectedNode = child;
        Assert.Same(first, manager.ActiveView);
        Assert.Equal("param", manager.ActiveParameter);
        Assert.Single(toolBar.Controls);
        Assert.True(grid.Visible && content.Controls.Contains(grid));
        Assert.True(console.Visible);

        // The empty view selects its own node, clears the toolbar and hides the console, which it
        // does not use.
        manager.ActivateView(second);
        Assert.Same(second.Node, tree.SelectedNode);
        Assert.Empty(toolBar.Controls);
        Assert.False(console.Visible);

        manager.ActivateView(first);
        // Returning to the first view reselects the child it had, not its root node.
        Assert.Same(child, tree.SelectedNode);

        tree.SelectedNode = outside;
        Assert.Null(manager.ActiveView);
        // First was deactivated twice: once when second activated and once now. The grid is hidden
        // and the console is shown again.
        Assert.Equal(2, first.Deactivated);
        Assert.Empty(toolBar.Controls);
        Assert.False(grid.Visible);
        Assert.True(console.Visible);
    }

    [Fact]
    public void ThemeGalleryLoadsBuiltInThemesAndRoundTripsAFile()
    {
        var gallery = new ThemeGallery();
        foreach (var name in new[] { ThemeName.Blue, ThemeName.Green, ThemeName.Orange, ThemeName.Dark, ThemeName.MetroOrange })
        {
            gallery.Name = name;
            Assert.Equal(name == ThemeName.MetroOrange ? "Dark" : name.ToString(), gallery.Theme.Description);
            Assert.NotEqual(Color.Empty, gallery.Theme.ToolBarStyle.BackColor);
            Assert.NotEqual(Color.Empty, gallery.Theme.GetButtonStyle(ButtonType.Standard).BackColor);
            // MetroOrange describes itself as Dark. Link shares the Standard style object.
            Assert.Same(gallery.Theme.ButtonStyles[ButtonType.Standard], gallery.Theme.GetButtonStyle(ButtonType.Link));
            // Sync.Client's download and upload buttons have styles of their own.
            Assert.NotSame(gallery.Theme.GetButtonStyle(ButtonType.Success), gallery.Theme.GetButtonStyle(ButtonType.Warning));
            Assert.NotSame(gallery.Theme.ButtonStyles[ButtonType.Standard], gallery.Theme.GetButtonStyle(ButtonType.Success));
        }

        gallery.Name = ThemeName.Green;
        // The Green theme goes to a temporary file and is loaded into a new gallery, which reports
        // the Custom name. Colours are compared by ToArgb because Color equality also compares
        // whether a colour is named.
        var file = Path.GetTempFileName();
        gallery.SaveAs(file);
        var loaded = new ThemeGallery();
        loaded.LoadFile(file);
        System.IO.File.Delete(file);

        Assert.Equal(ThemeName.Custom, loaded.Name);
        Assert.Equal(gallery.Theme.ToolBarStyle.SeparatorColor.ToArgb(), loaded.Theme.ToolBarStyle.SeparatorColor.ToArgb());
        Assert.Equal(gallery.Theme.GetButtonStyle(ButtonType.Danger).BackColor.ToArgb(), loaded.Theme.GetButtonStyle(ButtonType.Danger).BackColor.ToArgb());
    }

    [Fact]
    public void ConsoleWriterFormatsRewritesTrimsClearsAndRestores()
    {
        using var form = new Form();
        var box = new System.Windows.Forms.RichTextBox();
        form.Controls.Add(box);
        form.Show();
        // The 200 limit bounds the box's text, as the trimming below shows.
        var writer = new ConsoleWriter(box, 100, maxTextLength: 200);

        writer.Write("abc ", Color.Red, FontStyle.Bold);
        // Write returns a position, and a later Write with that position replaces the text in
        // place, turning 50% into 100%.
        var position = writer.Write("50%", Color.Green);
        writer.NewLine();
        box.Select(0, 1);
        Assert.Equal(Color.Red.ToArgb(), box.SelectionColor.ToArgb());
        Assert.True(box.SelectionFont.Bold);
        box.Select(4, 1);
        Assert.Equal(Color.Green.ToArgb(), box.SelectionColor.ToArgb());
        writer.Write(position: position, text: "100%");
        Assert.Equal("abc 100%\n", box.Text);

        var saved = writer.Save();
        writer.IsLocked = true;
        // While locked, Clear leaves the text unchanged.
        writer.Clear();
        Assert.Equal("abc 100%\n", box.Text);
        writer.IsLocked = false;
        writer.Clear();
        Assert.Equal("", box.Text);
        writer.Restore(saved);
        // The restored text is compared without trailing newlines.
        Assert.Equal("abc 100%", box.Text.TrimEnd('\n'));

        writer.Clear();
        // The clipboard is set first, so the test can show that writing and trimming leave it
        // untouched.
        Clipboard.SetText("mine");
        for (var i = 0; i < 30; i++) { writer.Write($"line {i:00}\n"); }
        // Thirty 8-character lines make 240 characters. The box ends at most 210 long, keeps the
        // newest line and starts on a whole line.
        Assert.True(box.TextLength <= 210);
        Assert.EndsWith("line 29\n", box.Text);
        Assert.StartsWith("line ", box.Text);
        Assert.Equal("mine", Clipboard.GetText());
    }

    [Fact]
    public void PropertyGridToolsShowOneRowPerElement()
    {
        // Each element becomes a property named by its index ("#0", "#1"), and its getter and
        // setter read and write the list directly.
        var list = new BrowsableList<Point> { new Point(1, 2), new Point(3, 4) };
        var properties = TypeDescriptor.GetProperties(list);

        Assert.Equal(new[] { "#0", "#1" }, properties.Cast<PropertyDescriptor>().Select(p => p.Name));
        Assert.Equal(new Point(3, 4), properties["#1"].GetValue(list));
        properties["#0"].SetValue(list, new Point(9, 9));
        Assert.Equal(new Point(9, 9), list[0]);
        // The converter shows the list as its count in parentheses.
        Assert.Equal("(2)", new BrowsableListConverter().ConvertTo(null, null, list, typeof(string)));

        // ListConverter gives a plain List one descriptor per element, and each descriptor reads
        // its element even with a null component.
        var expanded = new ListConverter().GetProperties(null, new List<string> { "a", "b", "c" }, null);
        Assert.Equal(3, expanded.Count);
        Assert.Equal("c", expanded[2].GetValue(null));
        Assert.True(new ListConverter().GetPropertiesSupported(null));
    }

    [Fact]
    public void HelpersConvertColoursRectanglesAndDpi()
    {
        // Channels are parsed from semicolon-separated text, and any non-numeric part gives null.
        // ToRgbString takes a separator and returns "" for Color.Empty.
        Assert.Equal(Color.FromArgb(34, 139, 34), ColorHelper.FromRgbString("34;139;34"));
        Assert.Null(ColorHelper.FromRgbString("34;x;34"));
        Assert.Equal("1,2,3", ColorHelper.ToRgbString(Color.FromArgb(1, 2, 3), ','));
        Assert.Equal("", ColorHelper.ToRgbString(Color.Empty));

        // The JSON converter reads "r;g;b", "#RRGGBB" and known names, and turns unparsable text
        // into Color.Empty. It writes known colours by name, others as "r;g;b", and Color.Empty as
        // null.
        var options = new JsonSerializerOptions { Converters = { new Dalroria.UI.Controls.Themes.ColorConverter() } };
        Assert.Equal(Color.FromArgb(34, 139, 34), JsonSerializer.Deserialize<Color>("\"34;139;34\"", options));
        Assert.Equal(Color.Red.ToArgb(), JsonSerializer.Deserialize<Color>("\"#FF0000\"", options).ToArgb());
        Assert.Equal(Color.Red, JsonSerializer.Deserialize<Color>("\"Red\"", options));
        Assert.Equal(Color.Empty, JsonSerializer.Deserialize<Color>("\"1;x\"", options));
        Assert.Equal("\"1;2;3\"", JsonSerializer.Serialize(Color.FromArgb(1, 2, 3), options));
        Assert.Equal("\"Red\"", JsonSerializer.Serialize(Color.Red, options));
        Assert.Equal("null", JsonSerializer.Serialize(Color.Empty, options));

        var r = new Rectangle(10, 10, 100, 50);
        // ApplyPadding shrinks each side: x is 10+2, y is 10+3, width is 100-2-4 = 94 and height
        // is 50-3-4 = 43.
        Assert.Equal(new Rectangle(12, 13, 94, 43), r.ApplyPadding(new Padding(2, 3, 4, 4)));
        // Centring 20x20 gives x = 10+(100-20)/2 = 50 and y = 10+(50-20)/2 = 25. BottomRight gives
        // 10+80 = 90 and 10+30 = 40.
        Assert.Equal(new Rectangle(50, 25, 20, 20), r.Resize(new Size(20, 20), ContentAlignment.MiddleCenter));
        Assert.Equal(new Rectangle(90, 40, 20, 20), r.Resize(new Size(20, 20), ContentAlignment.BottomRight));
        // Radius 0 gives a plain four-point path, while any radius adds points for the corners.
        Assert.Equal(4, r.AddRadius(0).PointCount);
        Assert.True(r.AddRadius(8).PointCount > 4);

        // DpiScale scales from 96, so 4 at 144 DPI is 4*144/96 = 6. For a Padding it is applied to
        // each side.
        Assert.Equal(4, 4.DpiScale(96));
        Assert.Equal(6, 4.DpiScale(144));
        Assert.Equal(new Padding(6), new Padding(4).DpiScale(144));
    }
}

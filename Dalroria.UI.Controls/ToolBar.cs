/*
 * Builds a themed toolbar on a panel by turning menu item descriptions into child controls. Show
 * clears the panel, then walks FixedItems followed by the given items, skipping hidden ones, and
 * creates a button, drop-down, label or separator for each. It lays them out from two cursors:
 * left-aligned items grow rightwards from the left padding, and the rest grow leftwards from the
 * right edge. Placeholders only move a cursor. ThemeGallery must be set before Show, because the
 * panel, label and separator colours come from its current theme; ImageList and DefaultStyleKey
 * feed every button.
 */
using System.ComponentModel;
using Dalroria.Core.Base.Extensions;
using Dalroria.UI.Controls.Helpers;
using Dalroria.UI.Controls.MenuItems;
using Dalroria.UI.Controls.Themes;

namespace Dalroria.UI.Controls;

/// <summary>
/// Provides control responsible for represent toolbars with many mods.
/// </summary>
public class ToolBar : Panel
{
    /// <summary>
    /// Shared by every button that Show creates; Clear removes its associations together with the
    /// controls, which it disposes.
    /// </summary>
    private readonly ToolTip toolTip;
    private IContainer components = null;

    public ToolBar()
    {
        InitializeComponent();
        toolTip = new ToolTip(components);
        FixedItems = new List<MenuItem>();
    }

    public ImageList ImageList { get; set; }

    public ThemeGallery ThemeGallery { get; set; }

    public ButtonType DefaultStyleKey { get; set; }

    public void Clear()
    {
        var controls = Controls.Cast<Control>().ToList();
        Controls.Clear();
        toolTip.RemoveAll();
        controls.ForEach(c => c.Dispose());
    }

    /// <summary>
    /// These items come before the per-call items on every Show, so they keep their place whichever
    /// menu is shown.
    /// </summary>
    public List<MenuItem> FixedItems { get; }

    public void Show(params MenuItem[] items)
    {
        Show(items.Select(x => x));
    }

    public void Show(IEnumerable<MenuItem> items)
    {
        // Show always rebuilds from scratch, so calling it twice does not duplicate controls.
        Clear();
        this.BackColor = ThemeGallery.Theme.ToolBarStyle.BackColor;
        // left and right are the next free x positions for each alignment, and both start inside
        // the scaled padding.
        var left = HighDpiHelper.DpiScale(Padding.Left, DeviceDpi);
        var right = Width - HighDpiHelper.DpiScale(Padding.Right, DeviceDpi);
        var top = HighDpiHelper.DpiScale(Padding.Top, DeviceDpi);
        // If the vertical padding is larger than the panel, items use the full panel height
        // instead of a negative one.
        var height = Height - HighDpiHelper.DpiScale(Padding.Top + Padding.Bottom, DeviceDpi);
        if (height < 0) height = Height;

        foreach (var item in FixedItems.Concat(items).Where(c => c.Visible))
        {
            Control control = null;

            if (item is MenuItems.Button button)
            {
                control = CreateButton(button, height);
                if (button.ToolTip.HasValue())
                {
                    toolTip.SetToolTip(control, button.ToolTip);
                }
                Controls.Add(control);
            }

            if (item is MenuItems.DropDown dropDown)
            {
                control = CreateDropDown(dropDown, height);
                Controls.Add(control);
            }

            if (item is MenuItems.Label label)
            {
                control = CreateLabel(label);
                Controls.Add(control);
                ResizeLabel(control, height);
            }

            if (item is MenuItems.Separator)
            {
                control = CreateSeparator(height);
                Controls.Add(control);
            }

            // A placeholder creates no control; it only reserves its scaled Width of empty space
            // on its side.
            if (item is Placeholder placeholder)
            {
                if (item.Aligment == ItemAligment.Left)
                {
                    left += HighDpiHelper.DpiScale(placeholder.Width, DeviceDpi);
                }
                else
                {
                    right -= HighDpiHelper.DpiScale(placeholder.Width, DeviceDpi);
                }
            }

            // Anchored to Top as well: under Mono an item anchored only left or right moves up as
            // later siblings are added.
            if (control != null)
            {
                control.Top = top;
                if (item.Aligment == ItemAligment.Left)
                {
                    control.Left = left;
                    // The left padding doubles as the gap between neighbours: with scaled left = 4
                    // and a 24-wide button, the button sits at x = 4 and the next left item starts
                    // at 4 + 24 + 4 = 32.
                    left = left + control.Width + HighDpiHelper.DpiScale(Padding.Left, DeviceDpi);
                    control.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                }
                else
                {
                    // Right-aligned items are placed from right to left, so the first one listed
                    // ends up rightmost.
                    control.Left = right - control.Width;
                    right = right - control.Width - HighDpiHelper.DpiScale(Padding.Right, DeviceDpi);
                    control.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                }
            }
        }
    }

    private Control CreateLabel(MenuItems.Label label)
    {
        return new System.Windows.Forms.Label()
        {
            Text = label.Text,
            Font = Font,
            ForeColor = ThemeGallery.Theme.ToolBarStyle.ForeColor,
            AutoSize = true
        };
    }

    /// <summary>
    /// Grows a short label by splitting the spare height into equal top and bottom padding: for
    /// height 30 and a 16-pixel label, padding is 7 on each side, so the auto-sized label reaches
    /// 30 and its text stays centred.
    /// </summary>
    private void ResizeLabel(Control control, in int height)
    {
        if (control.Height < height)
        {
            // Вычисление положения метки по вертикали.
            var padding = (height - control.Height) / 2;
            control.Padding = new Padding(0, padding, 0, padding);
        }
    }

    private Button CreateButton(MenuItems.Button button, int height)
    {
        var control = new Button
        {
            Command = button.Command,
            Text = button.Text,
            ImageList = ImageList,
            ImageKey = button.ImageKey,
            ThemeGallery = ThemeGallery,
            ButtonType = button.ButtonType ?? DefaultStyleKey,
            TransformImageColor = true,
            Height = height
        };

        // Icon-only buttons become a square whose side equals the item height, with the image
        // centred.
        if (button.Text.IsNullOrEmpty())
        {
            control.ImageAlign = ContentAlignment.MiddleCenter;
            control.Width = height;
        }
        else
        {
            // Выравнивание изображения кнопки:
            // - по центру вертикали:
            control.ImageAlign = ContentAlignment.MiddleLeft;
            // - изображения расположенно слева от текста:
            control.TextImageRelation = TextImageRelation.ImageBeforeText;
            // - текст кнопки выравнен влево:
            control.TextAlign = ContentAlignment.MiddleLeft;
            control.Padding = Padding;

            // A fixed Width is given in unscaled units and scaled to the current DPI; without it,
            // the button sizes itself to its text and image.
            if (button.Width.HasValue)
            {
                control.Width = HighDpiHelper.DpiScale(button.Width.Value, DeviceDpi);
            }
            else
            {
                control.AutoSize = true;
            }
        }

        return control;
    }

    private DropDown CreateDropDown(MenuItems.DropDown dropDown, int height)
    {
        return new DropDown()
        {
            Command = dropDown.Command,
            Text = dropDown.Text,
            DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList,
            DataSource = dropDown.Items,
            Height = height
        };
    }

    /// <summary>
    /// Separators are two units wide before DPI scaling and take their colours from the toolbar
    /// style.
    /// </summary>
    private Control CreateSeparator(int height)
    {
        return new Separator
        {
            Width = HighDpiHelper.DpiScale(2, DeviceDpi),
            Height = height,
            ForeColor = ThemeGallery.Theme.ToolBarStyle.SeparatorColor,
            BackColor = ThemeGallery.Theme.ToolBarStyle.BackColor
        };
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new Container();
    }
}

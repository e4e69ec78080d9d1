/*
 * Writes formatted log text into a RichTextBox. Each Write returns the span it wrote, and passing
 * that span back replaces the same text in place, so a line can be updated instead of appended
 * again. Before each write, the oldest text is trimmed once the box exceeds maxTextLength. After
 * each write, the caret moves to the end so the box scrolls to the latest output.
 */
using Dalroria.Core.Base.Types;

namespace Dalroria.UI.Controls.RichTextBox;

public class ConsoleWriter : IConsoleWriter
{
    private readonly System.Windows.Forms.RichTextBox richTextBox;
    private readonly int emptyLines;
    private readonly int maxTextLength;

    public ConsoleWriter(System.Windows.Forms.RichTextBox richTextBox, int tabPosition = 0, int emptyLines = 0, int maxTextLength = 100000)
    {
        this.richTextBox = richTextBox;

        // A single tab stop, in pixels, is set only when tabPosition is positive.
        if (tabPosition > 0)
        {
            this.richTextBox.SelectionTabs = new[] { tabPosition };
        }

        this.emptyLines = emptyLines;
        this.maxTextLength = maxTextLength;
    }

    /// <summary>
    /// Отобразить текст в контроле (по умолчанию в конце контрола).
    /// </summary>
    /// <param name="text">Текст для отображения.</param>
    /// <param name="format">Формат форматирования текста.</param>
    /// <param name="position">Позиция первого символа текста.</param>
    /// <returns>Позиция первого символа текста.</returns>

    public TextPosition Write(string text, TextFormat format, TextPosition position = null)
    {
        CutLongContent();

        // Получить позицию курсора в тексте для ввода новой строки
        position ??= new TextPosition { Start = richTextBox.TextLength };

        // Установка курсора в текстовом поле
        richTextBox.SelectionStart = position.Start;
        // Выделение ранее записанного текста
        richTextBox.SelectionLength = position.Len;

        // The format is applied to the selection just set, before the text is inserted.
        ApplyFormat(format);

        // Если текст этого сообщения был выведен ранее, то мы его заменяем.
        if (position.Len > 0)
        {
            richTextBox.SelectedText = text;
        }
        else
        {
            richTextBox.AppendText(text);
        }

        // Len becomes the new text's length, so a later call with this position replaces exactly
        // this text. Writing "50%" at end offset 120 gives Start 120 and Len 3; rewriting it as
        // "100%" selects 120–123 and leaves Len 4.
        position.Len = text.Length;

        ScrollToEnd();

        return position;
    }

    /// <summary>
    /// Отобразить текст в контроле (по умолчанию в конце контрола).
    /// </summary>
    /// <param name="text">Текст для отображения.</param>
    /// <param name="color">Цвет текста.</param>
    /// <param name="style">Шрифт.</param>
    /// <param name="size">Размер шрифта.</param>
    /// <param name="position">Позиция первого символа текста.</param>
    /// <returns>Позиция первого символа текста.</returns>
    public TextPosition Write(
        string text,
        Color? color = null,
        FontStyle? style = null,
        float? size = null,
        TextPosition position = null)
    {
        return Write(text, TextFormat.Get(color, style, size), position);
    }

    public void NewLine()
    {
        // Skipped on an empty box, so output never starts with a blank line.
        if (richTextBox.TextLength <= 0) return;
        richTextBox.AppendText("\n");
        ScrollToEnd();
    }

    private void ScrollToEnd()
    {
        richTextBox.SelectionStart = richTextBox.TextLength;
        richTextBox.SelectionLength = 0;
        richTextBox.ScrollToCaret();
    }

    public void Clear()
    {
        // A locked writer ignores Clear. Otherwise, emptyLines pre-fills the box with that many
        // line breaks.
        if (IsLocked) return;
        richTextBox.Clear();
        if (emptyLines > 0)
        {
            richTextBox.Text = new string('\n', emptyLines);
        }
    }

    public string Save()
    {
        return richTextBox.Rtf;
    }

    public void Restore(string value)
    {
        richTextBox.Rtf = value;
    }

    public bool IsLocked { get; set; }

    private void CutLongContent()
    {
        // With the default limit of 100000, the cut runs from the start through the first line
        // break at or after index 10000, so only whole lines are removed. If there is no break
        // after that point, the selection is empty and nothing is cut.
        if (richTextBox.TextLength > maxTextLength)
        {
            var pos = (richTextBox.Text.IndexOf('\n', maxTextLength / 10)) + 1;
            richTextBox.Select(0, pos);
            richTextBox.SelectedText = "";
        }
    }

    private void ApplyFormat(TextFormat format)
    {
        if (format == null) return;
        if (format.Color.HasValue)
        {
            richTextBox.SelectionColor = format.Color.Value;
        }

        if (format.Style.HasValue || format.Size.HasValue)
        {
            // A missing style or size is taken from the control's base Font, not from the
            // selection, and the font family always comes from that Font.
            var style = format.Style ?? richTextBox.Font.Style;
            var size = format.Size ?? richTextBox.Font.Size;

            richTextBox.SelectionFont = new Font(
                richTextBox.Font.FontFamily,
                size,
                style);
        }
    }
}

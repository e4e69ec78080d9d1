/*
 * Writes formatted text to a console and returns the TextPosition of the written text; the
 * console's content can be saved to a string and restored, and the console can be locked.
 */
using System.Drawing;

namespace Dalroria.Core.Base.Types
{
    public interface IConsoleWriter
    {
        TextPosition Write(string text, TextFormat format, TextPosition position = null);

        TextPosition Write(string text, Color? color = null, FontStyle? fontStyle = null, float? size = null, TextPosition position = null);

        void NewLine();

        void Clear();

        string Save();

        void Restore(string value);

        bool IsLocked { get; set; }
    }
}

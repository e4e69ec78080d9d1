using System.Drawing;

namespace Dalroria.Core.Base.Types
{
    public interface IProgressWriter
    {
        IProgress Write(string text, Color? color = null);

        void NewLine();

        void Clear();
    }

    /// <summary>
    /// A written progress line; Update writes its result after the text.
    /// </summary>
    public interface IProgress : IDisposable
    {
        void Update(string text);

        void Update(string text, Color color);
    }
}

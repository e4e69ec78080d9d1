/*
 * A span of text given by its start and length.
 */
namespace Dalroria.Core.Base.Types
{
    public class TextPosition
    {
        public int Start { get; set; }

        public int Len { get; set; }
    }
}

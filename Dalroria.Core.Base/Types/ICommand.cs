/*
 * An action that can be run with an optional parameter.
 */
namespace Dalroria.Core.Base.Types
{
    public interface ICommand
    {
        void Execute(object parameter = null);
    }
}

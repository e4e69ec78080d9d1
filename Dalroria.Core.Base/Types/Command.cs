/*
 * Wraps a delegate as an ICommand; Execute passes its parameter on and does nothing when there is
 * no delegate.
 */
namespace Dalroria.Core.Base.Types
{
    public class Command : ICommand
    {
        private readonly Action<object> action;

        public Command(Action<object> action)
        {
            this.action = action;
        }

        public void Execute(object parameter = null)
        {
            action?.Invoke(parameter);
        }
    }
}

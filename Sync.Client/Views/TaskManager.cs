using System.Threading;

namespace Sync.Client.Views
{
  public class TaskManager
  {
    private CancellationTokenSource cancellationTokenSource;

    public void Start()
    {
      cancellationTokenSource = new CancellationTokenSource();
      _ = cancellationTokenSource.Token.Register(() => StateChanged?.Invoke(this, false));

      StateChanged?.Invoke(this, true);
    }

    public void Stop()
    {
      // Raised once: after Cancel the token's callback has already raised the stopped state, and
      // a second Stop finds nothing running.
      var running = cancellationTokenSource?.IsCancellationRequested == false;
      cancellationTokenSource?.Dispose();
      cancellationTokenSource = null;
      if (running) StateChanged?.Invoke(this, false);
    }

    public void Cancel() => cancellationTokenSource.Cancel();

    public CancellationToken CancellationToken => cancellationTokenSource.Token;
    public event EventHandler<bool> StateChanged;
  }
}

/*
 * Contract for a splash screen that callers show and later hide.
 */
namespace Dalroria.Core.App
{
    public interface ISplashScreen
    {
        void Show();
        void Hide();
    }
}

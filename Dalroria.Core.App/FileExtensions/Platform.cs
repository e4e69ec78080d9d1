/*
 * Target platforms, where windows_32 and windows_64 equal x86 and x64.
 */
namespace Dalroria.Core.App.FileExtensions
{
    public enum Platform
    {
        Any,
        x86,
        x64,
        windows_32 = x86,
        windows_64 = x64
    }
}

/*
 * Names the install folder and the stored platform; Default puts the folder under the user's
 * application data.
 */
namespace Dalroria.Installer;

public class TargetInfo
{
    public string? Path { get; set; }

    public string? Platform { get; set; }

    public static TargetInfo Default => 
        new TargetInfo { Path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dalroria") };
}

/*
 * Stand-in for the System.Runtime.Loader assembly that Microsoft.Data.SqlClient's netstandard build
 * asks for and that .NET Framework lacks: the one load context is the application domain.
 */
using System.Reflection;

namespace System.Runtime.Loader;

public class AssemblyLoadContext
{
    public static AssemblyLoadContext Default { get; } = new AssemblyLoadContext();

    public static AssemblyLoadContext GetLoadContext(Assembly assembly) => Default;

    public event Func<AssemblyLoadContext, AssemblyName, Assembly> Resolving;

    public event Action<AssemblyLoadContext> Unloading;

    public Assembly LoadFromAssemblyPath(string assemblyPath) => Assembly.LoadFrom(assemblyPath);
}

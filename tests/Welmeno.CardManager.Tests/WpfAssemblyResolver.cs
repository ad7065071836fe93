using System.Runtime.CompilerServices;
using System.Runtime.Loader;

namespace Welmeno.CardManager.Tests;

/// <summary>
/// The WPF parts' types name WPF assemblies, which Linux has no runtime for. The test project
/// copies the managed WPF assemblies of the Windows desktop runtime package beside the tests so
/// that those types load (for the container's assembly scans); no WPF code runs.
/// </summary>
internal static class WpfAssemblyResolver
{
    [ModuleInitializer]
    internal static void Register() =>
        AssemblyLoadContext.Default.Resolving += (context, name) =>
        {
            string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
            return File.Exists(path) ? context.LoadFromAssemblyPath(path) : null;
        };
}

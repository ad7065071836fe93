using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;

namespace Welmeno.CardManager.Tests;

/// <summary>
/// The WPF parts' types name WPF assemblies, which Linux has no runtime for. The test project
/// copies the managed WPF assemblies of the Windows desktop runtime package beside the tests so
/// that those types load (for the container and its installers); no WPF code runs.
/// </summary>
internal static class WpfAssemblyResolver
{
    [ModuleInitializer]
    internal static void Register()
    {
        AssemblyLoadContext.Default.Resolving += (context, name) =>
        {
            string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
            return File.Exists(path) ? context.LoadFromAssemblyPath(path) : null;
        };

        // PresentationCore's module initializer, run as soon as code naming one of its types (or a
        // window or view, as MvvmWindsorInstaller does) runs, sets DPI awareness through user32 and
        // loads DirectWrite: a copy with that initializer made a bare return is loaded first.
        byte[] image = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "PresentationCore.dll"));
        using (var pe = new PEReader(new MemoryStream(image)))
        {
            var metadata = pe.GetMetadataReader();
            int rva = metadata.GetTypeDefinition(MetadataTokens.TypeDefinitionHandle(1)).GetMethods()
                .Select(metadata.GetMethodDefinition).Single(m => metadata.GetString(m.Name) == ".cctor").RelativeVirtualAddress;
            var section = pe.PEHeaders.SectionHeaders.Single(s => rva >= s.VirtualAddress && rva < s.VirtualAddress + s.VirtualSize);
            int offset = rva - section.VirtualAddress + section.PointerToRawData;
            image[offset + ((image[offset] & 3) == 2 ? 1 : 12)] = 0x2A; // ret, after a tiny or fat header
        }
        string patched = Path.Combine(Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "patched")).FullName, "PresentationCore.dll");
        File.WriteAllBytes(patched, image);
        AssemblyLoadContext.Default.LoadFromAssemblyPath(patched);
    }
}

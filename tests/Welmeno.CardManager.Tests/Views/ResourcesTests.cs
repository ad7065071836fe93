using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Welmeno.CardManager.ViewModels;
using Xunit;

namespace Welmeno.CardManager.Tests.Views;

public class ResourcesTests
{
    /// <summary>
    /// Every key the Designer class asks its ResourceManager for (plus the keys the code asks for
    /// beside it) stands in the resx beside it.
    /// </summary>
    [Theory]
    [InlineData("Welmeno.CardManager.UI/src/Resources", "Unknown |unlocked ")]
    [InlineData("Welmeno.CardManager.UI.ProId/src/Welmeno/CardManager/UI/Resources", "")]
    public void EveryDesignerKeyIsInTheResx(string folder, string extraKeys)
    {
        var dir = Path.Combine(FindRepoRoot(), folder);
        var keys = Regex.Matches(File.ReadAllText(Path.Combine(dir, "StringResources.Designer.cs")), @"GetString\(""(?<key>[^""]+)""")
                        .Select(m => m.Groups["key"].Value)
                        .Concat(extraKeys.Split('|', StringSplitOptions.RemoveEmptyEntries))
                        .ToList();
        Assert.NotEmpty(keys);

        var resx = XDocument.Load(Path.Combine(dir, "StringResources.resx"))
                            .Root!.Elements("data")
                            .Where(d => !string.IsNullOrEmpty(d.Element("value")?.Value))
                            .Select(d => (string)d.Attribute("name")!)
                            .ToHashSet();

        Assert.Empty(keys.Where(k => !resx.Contains(k)).Select(k => $"'{k}'"));
    }

    /// <summary>
    /// Every pack URI of the image holders names a file inside the project that builds the
    /// assembly the URI names.
    /// </summary>
    [Theory]
    [InlineData("Welmeno.CardManager.UI/src/Resources/TitleImages.cs")]
    [InlineData("Welmeno.CardManager.UI/src/Resources/PinPadDialogImages.cs")]
    [InlineData("Welmeno.CardManager.UI.ProId/src/Welmeno/CardManager/UI/Themes/ProId/TitleImages.cs")]
    [InlineData("Welmeno.CardManager.UI.ProId/src/Welmeno/CardManager/UI/Themes/ProId/TreeImages.cs")]
    [InlineData("Welmeno.CardManager.UI.ProId/src/Welmeno/CardManager/UI/Themes/ProId/StatusImages.cs")]
    [InlineData("Welmeno.CardManager.UI.ProId/src/Welmeno/CardManager/UI/Themes/ProId/CommonImages.cs")]
    public void EveryPackUriNamesAProjectFile(string holder)
    {
        var root = FindRepoRoot();
        var uris = Regex.Matches(File.ReadAllText(Path.Combine(root, holder)),
                                 @"pack://application:,,,/(?<asm>[\w.]+);component/(?<path>[^""]+)");
        Assert.NotEmpty(uris);

        var missing = uris.Where(m => !ProjectHolds(root, m.Groups["asm"].Value, m.Groups["path"].Value))
                          .Select(m => m.Value)
                          .Distinct()
                          .ToList();

        Assert.Empty(missing);
    }

    /// <summary>
    /// The build puts the licence page and the user guide into the program's output folder under the
    /// names the code opens, for each culture AppLanguage selects (the licence path from
    /// AboutApplicationViewModel's own CreateLicenseFilePath, the guide's as OpenUserGuide builds it).
    /// </summary>
    [Fact]
    public void LicencePageAndUserGuideStandBesideTheProgram()
    {
        var root = FindRepoRoot();
        var output = Path.Combine(root, "Welmeno.CardManager",
            Path.GetRelativePath(Path.Combine(root, "tests", "Welmeno.CardManager.Tests"), AppContext.BaseDirectory));
        var licencePath = typeof(AboutApplicationViewModel).GetMethod("CreateLicenseFilePath", BindingFlags.Instance | BindingFlags.NonPublic)!;
        var cultures = typeof(CultureInfoStrings).GetFields().Where(f => f.Name.EndsWith("Specific"))
            .Select(f => new CultureInfo((string)f.GetRawConstantValue()!)).ToList();
        Assert.Equal(5, cultures.Count);

        var missing = cultures.SelectMany(culture => new[]
            {
                (string)licencePath.Invoke(RuntimeHelpers.GetUninitializedObject(typeof(AboutApplicationViewModel)), [culture])!,
                $@"UserGuides\Card-Manager-User-Guide_{culture.TwoLetterISOLanguageName.ToUpper()}.pdf",
            })
            .Where(name => !File.Exists(Path.Combine(output, name.Replace('\\', Path.DirectorySeparatorChar))));

        Assert.Empty(missing);
    }

    private static bool ProjectHolds(string root, string assemblyName, string componentPath)
    {
        var project = Directory.EnumerateFiles(root, "*.csproj", SearchOption.AllDirectories)
                               .FirstOrDefault(p => XDocument.Load(p).Descendants("AssemblyName")
                                                             .Any(a => a.Value == assemblyName));
        if (project == null)
        {
            return false;
        }

        // Pack URIs are case-insensitive; the project maps its src/ tree onto the component paths.
        var suffix = "/" + componentPath;
        return Directory.EnumerateFiles(Path.GetDirectoryName(project)!, "*", SearchOption.AllDirectories)
                        .Select(f => f.Replace('\\', '/'))
                        .Where(f => !f.Contains("/bin/") && !f.Contains("/obj/"))
                        .Any(f => f.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Walks up from the test's base directory; a build with its artifacts outside the tree falls
    /// back to the folder this source file was compiled from.
    /// </summary>
    internal static string FindRepoRoot([CallerFilePath] string sourceFile = "")
    {
        foreach (var start in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(sourceFile) })
        {
            for (var dir = string.IsNullOrEmpty(start) ? null : new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                if (dir.EnumerateFiles("Welmeno.CardManager.slnx").Any())
                {
                    return dir.FullName;
                }
            }
        }

        throw new DirectoryNotFoundException("repository root not found");
    }
}

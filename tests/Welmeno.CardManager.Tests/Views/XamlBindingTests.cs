using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Welmeno.CardManager.ViewModels;
using Xunit;

namespace Welmeno.CardManager.Tests.Views;

/// <summary>
/// Every path a view's XAML binds names public properties where WPF looks them up at runtime, on
/// the object's own class: the view model is the class implementing the type of the view's
/// ViewModel property (or of its constructor's view-model parameter). An item template or container style binds the
/// item type of the nearest ItemsSource; DataContext="{Binding X}" rebinds what lies below. A
/// binding naming an element (ElementName, RelativeSource) is checked from its DataContext or Tag
/// on, which hold the view's view model (the tree's panels carry the window's in their Tag); the
/// element's own WPF properties are not checked.
/// </summary>
public class XamlBindingTests
{
    private static readonly Assembly[] Parts = typeof(MainWindowViewModel).Assembly.GetReferencedAssemblies()
        .Where(a => a.Name!.StartsWith("Welmeno.")).Select(Assembly.Load).Append(typeof(MainWindowViewModel).Assembly).ToArray();

    private static readonly Type[] Classes = Parts.SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract).ToArray();

    private static readonly Type CollectionView = Type.GetType("System.Windows.Data.CollectionView, PresentationFramework", true)!;

    [Fact]
    public void EveryBoundNameExistsOnTheViewModel()
    {
        var root = ResourcesTests.FindRepoRoot();
        var errors = new List<string>();
        var checkedCount = 0;
        foreach (var file in new[] { "Welmeno.CardManager", "Welmeno.CardManager.UI" }
                     .SelectMany(part => Directory.EnumerateFiles(Path.Combine(root, part, "src"), "*.xaml", SearchOption.AllDirectories)))
        {
            var xaml = XDocument.Load(file).Root!;
            if (!xaml.DescendantsAndSelf().Attributes().Any(a => a.Value.StartsWith("{Binding")))
                continue;

            var viewModel = Candidates(ViewModelOf(xaml.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"))!.Value));
            Walk(xaml, viewModel, [], viewModel, (value, ok) =>
            {
                checkedCount++;
                if (!ok) errors.Add($"{Path.GetFileName(file)}: {value}");
            });
        }

        Assert.Empty(errors);
        Assert.True(checkedCount > 100);
    }

    private static Type ViewModelOf(string viewClass)
    {
        var view = Parts.Select(a => a.GetType(viewClass)).Single(t => t != null)!;
        return view.GetProperty("ViewModel", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)?.PropertyType
               ?? view.GetConstructors().SelectMany(c => c.GetParameters()).Select(p => p.ParameterType).Single(t => t.Name.EndsWith("ViewModel"));
    }

    private static void Walk(XElement element, Type[] context, Type[] items, Type[] viewModel, Action<string, bool> report)
    {
        if (element.Name.LocalName is "DataTemplate" or "HierarchicalDataTemplate" || element.Name.LocalName.EndsWith(".ItemContainerStyle"))
            context = items;

        // DataContext first: the element's other bindings bind to what it names.
        foreach (var attribute in element.Attributes().OrderBy(a => a.Name.LocalName != "DataContext"))
        {
            var (path, named) = Parse(attribute.Value);
            var fromDataContext = Regex.Match(path ?? "", @"^(?:.*\.)?(?:DataContext|Tag)(?:\.(?<rest>.+))?$");
            if (path == null || (named && !fromDataContext.Success))
                continue;

            var types = named ? Resolve(viewModel, fromDataContext.Groups["rest"].Value) : Resolve(context, path);
            report(attribute.Value, types.Length > 0);
            if (attribute.Name.LocalName == "DataContext")
                context = types;
            else if (attribute.Name.LocalName == "ItemsSource")
                items = types.Select(ItemType).OfType<Type>().SelectMany(Candidates).ToArray();
        }

        foreach (var child in element.Elements())
            Walk(child, context, items, viewModel, report);
    }

    /// <summary>
    /// The path of a {Binding …} (null for another value or a binding to a given Source), and
    /// whether the binding names its source element.
    /// </summary>
    private static (string? Path, bool Named) Parse(string value)
    {
        if (!value.StartsWith("{Binding"))
            return (null, false);

        // Commas outside nested {…}; the first part without '=' is the path.
        var parts = Regex.Split(value[8..^1], @",(?![^{]*\})").Select(p => p.Trim()).ToArray();
        var path = parts.FirstOrDefault(p => !p.Contains('=')) ?? parts.FirstOrDefault(p => p.StartsWith("Path="))?[5..] ?? "";
        return (parts.Any(p => p.StartsWith("Source=")) ? null : path, parts.Any(p => p.StartsWith("ElementName=") || p.StartsWith("RelativeSource=")));
    }

    /// <summary>
    /// The types the path can end on: each step a public property of a type the previous step can
    /// be, an indexer step its item type; none when a step names nothing.
    /// </summary>
    private static Type[] Resolve(Type[] types, string path)
    {
        foreach (var step in path.Split('.', StringSplitOptions.RemoveEmptyEntries))
        {
            types = types.SelectMany(t => Property(t, step.Split('[')[0]))
                         .Select(t => step.Contains('[') ? t.GetProperties().FirstOrDefault(p => p.GetIndexParameters().Length == 1)?.PropertyType ?? t.GetElementType() : t)
                         .OfType<Type>()
                         .SelectMany(Candidates)
                         .Distinct()
                         .ToArray();
        }

        return types;
    }

    /// <summary>
    /// A name WPF does not find on a collection it looks up on the collection's view, then on its current item.
    /// </summary>
    private static IEnumerable<Type> Property(Type type, string name)
    {
        var property = name.Length == 0 ? type : type.GetProperties().FirstOrDefault(p => p.Name == name)?.PropertyType;
        if (property != null || ItemType(type) is not { } item)
            return property == null ? [] : [property];

        var onView = Property(CollectionView, name).ToArray();
        return onView.Length > 0 ? onView : Candidates(item).SelectMany(t => Property(t, name));
    }

    /// <summary>
    /// At runtime a binding sees the object's class: an interface stands for the classes
    /// implementing it (itself and its bases only when the parts implement it nowhere).
    /// </summary>
    private static Type[] Candidates(Type type)
    {
        if (!type.IsInterface)
            return [type];

        var classes = Classes.Where(type.IsAssignableFrom).ToArray();
        return classes.Length > 0 ? classes : [type, .. type.GetInterfaces()];
    }

    private static Type? ItemType(Type type) =>
        type == typeof(string) ? null : type.GetInterfaces().Append(type)
            .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0];
}

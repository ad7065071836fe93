using System.Windows;

// Default styles of this assembly's controls (the Throbber) come from Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

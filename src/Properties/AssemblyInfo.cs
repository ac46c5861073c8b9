using System.Windows;

// Generic.xaml in the themes folder of this assembly holds the controls' default styles.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

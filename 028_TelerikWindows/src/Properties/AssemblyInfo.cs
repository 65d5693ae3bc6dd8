using System.Runtime.CompilerServices;
using System.Windows;

[assembly: InternalsVisibleTo("Controls.Tests")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

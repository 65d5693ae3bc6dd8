using System.Runtime.CompilerServices;
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: InternalsVisibleTo("Telerik.Windows.Controls.Input")]
[assembly: InternalsVisibleTo("Telerik.Windows.Controls.Navigation")]
[assembly: InternalsVisibleTo("Telerik.Windows.Controls.Diagrams")]
[assembly: InternalsVisibleTo("Telerik.Windows.Controls.RibbonView.2013.2.0812.1140")]
[assembly: InternalsVisibleTo("Telerik.Windows.Controls.GridView")]
[assembly: InternalsVisibleTo("Telerik.Windows.Controls.DataVisualization")]
[assembly: InternalsVisibleTo("Controls.Tests")]

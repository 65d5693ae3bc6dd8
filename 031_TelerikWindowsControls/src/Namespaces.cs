// Namespaces the grid's files name in a using line but that hold no type of this assembly.
namespace Telerik.Windows.Controls.TreeView { }
namespace Telerik.Windows.Controls.ScrollView { }
namespace Telerik.Windows.Controls.Layouts.Primitives { }
namespace Telerik.Windows.Controls.Data.DataSource { }
namespace Telerik.Windows.Controls.GridView.Data { }
namespace Telerik.Windows.Controls.Automation.Peers { }

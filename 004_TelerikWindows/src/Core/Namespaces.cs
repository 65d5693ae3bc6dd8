// Namespaces that 004's files name in a using directive and that hold no type.
namespace Telerik.Windows.Controls.ChartView { }
namespace Telerik.Windows.Controls.Automation { }
namespace Telerik.Windows.Controls.DragDrop { }

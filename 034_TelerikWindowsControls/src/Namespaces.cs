// Namespaces that 034's files name in a using directive and that hold no type.
namespace Telerik.Windows.Controls.Animation { }

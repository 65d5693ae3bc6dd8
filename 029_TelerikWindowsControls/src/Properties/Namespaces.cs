// Namespaces that using lines of this part name but that hold no type of their own.
namespace Telerik.Windows.Controls.Diagrams.AutomationPeers { }

namespace Telerik.Windows.Controls.Diagrams.ToolServices { }

namespace Telerik.Windows.Controls.Diagrams.Connections { }

namespace Telerik.Windows.Diagrams.Core.Serialization { }

namespace Telerik.Windows.Diagrams.Commands { }

namespace Telerik.Windows.Controls.Diagrams.Automation.Peers { }

namespace Telerik.Windows.Controls.Diagrams.AdvancedLayout { }

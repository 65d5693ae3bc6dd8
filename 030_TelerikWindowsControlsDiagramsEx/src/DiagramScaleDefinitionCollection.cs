using System.Collections.Generic;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    /// <summary>
    /// The list of predefined scales for the diagram control.
    /// </summary>
    public class DiagramScaleDefinitionCollection : List<DiagramScaleDefinition>
    {
    }
}

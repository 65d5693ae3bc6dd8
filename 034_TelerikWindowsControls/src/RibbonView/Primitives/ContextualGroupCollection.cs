/*
 * A freezable collection restricted to RadRibbonContextualGroup items; it adds no members.
 */
namespace Telerik.Windows.Controls.RibbonView.Primitives
{
    public class ContextualGroupCollection : System.Windows.FreezableCollection<RadRibbonContextualGroup>
    {
    }
}

/*
 * A stack collection of touch handlers that the controller appends to and goes through in order.
 */
using Telerik.Windows.Documents.Utils;

namespace Telerik.Windows.Input.Touch
{
    internal class TouchHandlersStack : StackCollection<ITouchHandler>
    {
    }
}

using System.Windows;
using System.Windows.Input;

namespace Telerik.Windows.Controls.Input.Touch.HandlerArgs
{
    /// <summary>
    /// Arguments for one touch event. Handled, from the base class, tells the controller whether to
    /// keep or drop handler capture.
    /// </summary>
    internal class TouchHandlerArgs : TouchHandlerArgsBase
    {
        public TouchHandlerArgs()
        {
        }

        public TouchHandlerArgs(bool isSimulated)
            : base(isSimulated)
        {
        }

        /// <summary>
        /// Gets or sets PrimaryTouchPoint from the Touch events
        /// </summary>
        public Point PrimaryTouchPoint { get; set; }

        /// <summary>
        /// Gets or sets TouchPoints from the Touch events
        /// </summary>
        public TouchPoint[] TouchPoints { get; set; }
    }
}

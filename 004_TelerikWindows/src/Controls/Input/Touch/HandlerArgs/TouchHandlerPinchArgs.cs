/*
 * Carries the two touch positions of a pinch gesture in a handler argument that also records
 * whether the input was simulated.
 */
using System.Windows;

namespace Telerik.Windows.Controls.Input.Touch.HandlerArgs
{
    internal class TouchHandlerPinchArgs : TouchHandlerArgsBase
    {
        public TouchHandlerPinchArgs()
        {
        }

        public TouchHandlerPinchArgs(bool isSimulated)
            : base(isSimulated)
        {
        }

        public Point Point1 { get; set; }

        public Point Point2 { get; set; }
    }
}

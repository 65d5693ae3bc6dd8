using System;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>
    /// Represents a cancelable event args
    /// </summary>
    public class CancelingEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the CancelingEventArgs class.
        /// </summary>
        public CancelingEventArgs() : base()
        {

        }
        /// <summary>
        /// Gets or sets whether the event will be canceled.
        /// </summary>
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Represents a cancelable manipulation event args.
    /// </summary>
    public class CancelingManipulationEventArgs : CancelingEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the CancelingManipulationEventArgs class.
        /// </summary>
        public CancelingManipulationEventArgs() { }

        /// <summary>
        /// /// Initializes a new instance of the CancelingManipulationEventArgs class.
        /// </summary>
        /// <param name="mousePosition"></param>
        public CancelingManipulationEventArgs(Point mousePosition)
        {
            // With the parameterless constructor MousePosition stays at the origin, which cannot
            // be told apart from a real click at (0,0).
            this.MousePosition = mousePosition;
        }

        /// <summary>
        /// Gets the current mouse position.
        /// </summary>
        public Point MousePosition { get; private set; }
    }


    /// <summary>
    /// MousePosition holds the current position. The drag delta is current minus start; for
    /// example, start (10,10) and current (25,5) give (15,-5).
    /// </summary>
    public class CancelingPositionChangedEventArgs : CancelingManipulationEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the CancelingPositionChangedEventArgs class.
        /// </summary>
        /// <param name="startMousePosition">The mouse position, when the manipulation started</param>
        /// <param name="currentMousePosition">The current mouse position</param>
        public CancelingPositionChangedEventArgs(Point startMousePosition, Point currentMousePosition)
            : base(currentMousePosition)
        {
            this.StartMousePosition = startMousePosition;
        }

        /// <summary>
        /// Gets the start mouse position. The mouse position, when the manipulation started.
        /// </summary>
        public Point StartMousePosition { get; private set; }
    }

}

/*
 * Carries the legend item that changed and the name of its changed property to handlers of the
 * change.
 */
using System;

namespace Telerik.Windows.Controls.Legend
{
    internal class LegendItemChangedEventArgs : EventArgs
    {
        internal LegendItemChangedEventArgs(LegendItem item, string propertyName)
        {
            this.Item = item;
            this.PropertyName = propertyName;
        }

        internal LegendItem Item { get; private set; }

        internal string PropertyName { get; private set; }
    }
}

using System.Windows;

namespace Telerik.Windows.Controls.Calendar
{
    /// <summary>
    /// Positions child elements in sequential uniform cells, that are arranged in a rectangular grid. Acts the same way as the Row Panel in the Calendar.
    /// </summary>
    public class CalendarPanel : Telerik.Windows.Controls.Primitives.RadUniformGrid
    {
    }
}

using Telerik.Windows.Data;

namespace Telerik.Windows.Controls.Sparklines
{
	/// <summary>
	/// Represents a collection of <see cref="SparkDataPoint"/> objects.
	/// </summary>
    public class DataPointCollection : ObservableItemCollection<SparkDataPoint>
    {
    }
}

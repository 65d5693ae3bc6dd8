using System;

namespace Telerik.Windows.Controls.Sparklines
{
	/// <summary>
	/// Implements convertation between <see cref="Rect"/> and <see cref="Geometry"/> through two-way binding.
	/// </summary>
    [Obsolete("Please, use RectToRectangleGeometryConverter class instead")]
    public class RectToRectangleGeometryConveter : RectToRectangleGeometryConverter
    {
    }
}

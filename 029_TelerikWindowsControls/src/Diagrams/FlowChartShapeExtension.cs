using System;
using System.Windows.Markup;

namespace Telerik.Windows.Controls.Diagrams
{
	/// <summary>
	/// Provides shape geometries for flowcharts.
	/// </summary>
	/// <example>
	///     <code lang="XAML">
	///         <![CDATA[
	/// <Triggers>
	/// 	<DataTrigger
	/// 		Binding="{Binding Path=Info.Shape}"
	/// 		Value="Terminator">
	/// 
	/// 		<Setter Property="Geometry">
	/// 			<Setter.Value>
	/// 				<telerik:FlowChartShapeExtension ShapeType="Terminator" />
	/// 			</Setter.Value>
	/// 		</Setter>
	/// 	</DataTrigger>
	/// </Triggers>
	///         ]]>
	///     </code>
    /// </example>
    public class FlowChartShapeExtension : MarkupExtension
    {
        public FlowChartShapeExtension()
        {
        }

        /// <summary>
        /// Gets or sets the shape that will be shown on canvas.
        /// </summary>
        /// <example>
        ///     <code lang="XAML">
        ///         <![CDATA[
        /// <telerik:FlowChartShapeExtension ShapeType="Terminator" />         
        ///         ]]>
        ///     </code>
        /// </example>
        public FlowChartShapeType ShapeType { get; set; }

        /// <summary>
        /// Each call asks ShapeFactory for the geometry of the current ShapeType.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return ShapeFactory.GetShapeGeometry(this.ShapeType);
        }
    }
}

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
	/// <summary>
	/// Defines the available <see cref="RulerScaleItem"/> types.
	/// </summary>
	public enum DiagramScaleItemType
	{
	/// <summary>
	/// Defines a XSmall size ruler tick.
	/// </summary>
		XSmallTick,
				/// <summary>
	/// Defines a Small size ruler tick.
	/// </summary>
		SmallTick,
				/// <summary>
	/// Defines a Medium size ruler tick.
	/// </summary>
		MediumTick,
				/// <summary>
	/// Defines a Large size ruler tick.
	/// </summary>
		LargeTick,
		/// <summary>
		/// Defines a label.
		/// </summary>
		Label,
				/// <summary>
		/// Defines a custom type item.
		/// </summary>
		Custom,
		/// <summary>
		/// Defines an undefined item.
		/// </summary>
		Undefined

	}
}

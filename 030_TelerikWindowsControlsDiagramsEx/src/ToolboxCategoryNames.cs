/*
 * Holds the constant category name strings for toolbox items, one per shape group.
 */
namespace Telerik.Windows.Controls.Diagrams.Extensions
{
	internal static class ToolboxCategoryNames
	{
		public const string Arrows = "Arrow";
		public const string BasicShapes = "Basic";
		public const string FlowChart = "Flowchart";
		public const string Container = "Container";
	}
}

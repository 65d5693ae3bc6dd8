/*
 * Holds the settings that other code reads to arrange shapes in layers: spacing, margins around
 * shapes, components and the whole result, the width used for laying out components, and flags for
 * containers, invisible items and animation. The constructor sets the defaults, and Orientation
 * keeps its type's default value.
 */
using System.Windows;
namespace Telerik.Windows.Diagrams.Core
{
	public class SugiyamaSettings
	{
		public SugiyamaSettings()
		{
			this.VerticalDistance = 25.0;
			this.HorizontalDistance = 120.0;
			this.ShapeMargin = new Size(5.0, 5.0);
			this.IgnoreNodeSize = false;
			this.ComponentsGridWidth = 1024.0;
			this.TotalMargin = new Size(50.0, 50.0);
			this.ComponentMargin = new Size(20.0, 20.0);
			this.IgnoreContainers = false;
			this.LayoutContainerChildren = false;
			this.AnimateTransitions = false;
			this.IgnoreInvisible = true;
		}
		public bool IgnoreContainers
		{
			get;
			set;
		}
		public bool IgnoreInvisible
		{
			get;
			set;
		}
		public bool LayoutContainerChildren
		{
			get;
			set;
		}
		public Orientation Orientation
		{
			get;
			set;
		}
		public double HorizontalDistance
		{
			get;
			set;
		}
		/// <summary>
		/// The constructor is the only setter and assigns false, so this always reads false.
		/// </summary>
		public bool IgnoreNodeSize
		{
			get;
			private set;
		}
		public Size ShapeMargin
		{
			get;
			set;
		}
		public Size ComponentMargin
		{
			get;
			set;
		}
		public Size TotalMargin
		{
			get;
			set;
		}
		public double VerticalDistance
		{
			get;
			set;
		}
		public double ComponentsGridWidth
		{
			get;
			set;
		}
		public bool AnimateTransitions
		{
			get;
			set;
		}
	}
}

/*
 * A mutable set of tree layout options. The constructor sets the defaults, such as a tree-down
 * layout, horizontal separation 90, vertical separation 50 and component margins of 20, and Roots
 * is a fixed list that callers fill in place.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    public sealed class TreeLayoutSettings
    {
        /// <summary>
        /// Readonly, so Roots always returns this same list; callers add their root shapes to it
        /// rather than replacing it.
        /// </summary>
        private readonly List<IShape> roots = new List<IShape>();
        public TreeLayoutSettings()
        {
            TreeLayoutType = TreeLayoutType.TreeDown;
            HorizontalSeparation = 90;
            VerticalSeparation = 50;
            UnderneathVerticalTopOffset = 15;
            UnderneathHorizontalOffset = 15;
            UnderneathVerticalSeparation = 15;
            RadialSeparation = 150;
            RadialFirstLEvelSeparation = 200;
            ComponentsGridWidth = 1024;
            TotalMargin = new Size(50, 50);
            ComponentMargin = new Size(20, 20);
            KeepComponentsInOneRadialLayout = false;
            AnimateTransitions = false;
            StartRadialAngle = 0;
            // 2π radians, so with StartRadialAngle 0 the default radial span covers the whole
            // circle.
            EndRadialAngle = 2 * Math.PI;
            IgnoreContainers = false;
            LayoutContainerChildren = false;
            // Defaults to true, unlike the other boolean options, which all start false.
            IgnoreInvisible = true;
        }

        public bool IgnoreInvisible { get; set; }

        public bool IgnoreContainers { get; set; }

        public bool LayoutContainerChildren { get; set; }

        public Size ComponentMargin { get; set; }

        public double ComponentsGridWidth { get; set; }

        public double EndRadialAngle { get; set; }

        public double HorizontalSeparation { get; set; }

        public bool KeepComponentsInOneRadialLayout { get; set; }

        public TreeLayoutType TreeLayoutType { get; set; }

        public double RadialSeparation { get; set; }

        public double RadialFirstLEvelSeparation { get; set; }

        public IList<IShape> Roots
        {
            get
            {
                return this.roots;
            }
        }

        public double StartRadialAngle { get; set; }

        public Size TotalMargin { get; set; }

        public double UnderneathHorizontalOffset { get; set; }

        public double UnderneathVerticalSeparation { get; set; }

        public double UnderneathVerticalTopOffset { get; set; }

        /// <summary>
        /// The constructor does not set this, so it starts at 0.
        /// </summary>
        public double VerticalDistance { get; set; }

        public double VerticalSeparation { get; set; }

        /// <summary>
        /// The constructor does not set this either, so it starts at level 0.
        /// </summary>
        public int TipOverTreeStartLevel { get; set; }

        public bool AnimateTransitions { get; set; }
    }
}

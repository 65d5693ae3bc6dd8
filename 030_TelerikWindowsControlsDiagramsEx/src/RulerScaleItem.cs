/*
 * Represents one tick or label on a ruler at a given value, with its on-screen position, its
 * placement and the definition that produced it. Equality uses value, position and whether the
 * item is a label. Items recomputed with the same values therefore count as the same item in sets
 * and dictionary lookups, while a zoom change that moves positions makes every item new.
 */
using System;
using System.Diagnostics;
using System.Windows.Controls;

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    [DebuggerDisplay("Value: {Value} :: Position {Position} :: Label {IsLabel}")]
    public class RulerScaleItem : IEquatable<RulerScaleItem>
    {
        private readonly int hashCode;

        private readonly DiagramScaleItemDefinition scaleItemDefinition;

        internal RulerScaleItem(double value, double position, DiagramScaleItemDefinition scaleItemDefinition, Dock placement = Dock.Top)
        {
            this.Value = value;
            this.Position = position;
            this.Placement = placement;
            this.scaleItemDefinition = scaleItemDefinition;

            // The hash is computed once, because the properties it uses are only set in this
            // constructor. It combines value, placement and label flag with exclusive-or.
            this.hashCode = this.Value.GetHashCode() ^ this.Placement.GetHashCode() ^ this.IsLabel.GetHashCode();
        }

        internal double Value { get; private set; }

        internal double Position { get; private set; }

        internal Dock Placement { get; private set; }

        /// <summary>
        /// An item without a definition reports Undefined, which the ruler maps to
        /// XSmallTickContainer.
        /// </summary>
        internal DiagramScaleItemType ItemType
        {
            get
            {
                if (this.scaleItemDefinition != null)
                {
                    return this.scaleItemDefinition.Type;
                }

                return DiagramScaleItemType.Undefined;
            }
        }

        internal bool IsLabel
        {
            get
            {
                return this.scaleItemDefinition != null &&
                    this.scaleItemDefinition.Type == DiagramScaleItemType.Label;
            }
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as RulerScaleItem);
        }

        /// <summary>
        /// Tick type, apart from the label flag, is not compared, so two ticks of different types
        /// at the same value and position are equal.
        /// </summary>
        public bool Equals(RulerScaleItem other)
        {
            return !object.ReferenceEquals(other, null) 
                && this.Value == other.Value 
                && this.Position == other.Position
                && this.IsLabel == other.IsLabel;
        }

        public override int GetHashCode()
        {
            return this.hashCode;
        }
    }
}

/*
 * Holds a dash pattern as a collection of dash lengths, a start offset and a numeric Id, with a
 * static table for looking styles up by Id and a Clone that copies the pattern.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Telerik.Windows.Diagrams.Core
{
    public class DashStyle
    {
        private static readonly Dictionary<int, DashStyle> PredefinedStyles = new Dictionary<int, DashStyle>();

        public DashStyle(DoubleCollection dashes, double offset)
        {
            // The given collection is stored as is, so later changes to it show through Dashes; a
            // null argument leaves Dashes null.
            this.Dashes = dashes;
            this.Offset = offset;
            this.Id = 5;
        }

        public DashStyle()
        {
            this.Offset = 0;
            this.Dashes = new DoubleCollection();
            this.Id=0;
        }

        public double Offset { get; set; }

        public DoubleCollection Dashes { get; private set; }

        public int Id { get; set; }

        public static DashStyle FromId(int id)
        {
            // An Id missing from the table gives null rather than an exception.
            if (PredefinedStyles.ContainsKey(id))
            {
                return PredefinedStyles[id];
            }
            return null;
        }

        public DashStyle Clone()
        {
            var dashStyle = new DashStyle { Offset = this.Offset, Id = this.Id };
            // The copy gets its own collection, so editing it leaves this style alone; a null
            // Dashes clones to an empty one.
            if (this.Dashes != null)
            {
                foreach (double dash in this.Dashes)
                {
                    var double_dash = dash;
                    dashStyle.Dashes.Add(double_dash);
                }
            }

            return dashStyle;
        }

        public override string ToString()
        {
            return string.Format("Dash style [{0}]", (object)Id);
        }
    }
}

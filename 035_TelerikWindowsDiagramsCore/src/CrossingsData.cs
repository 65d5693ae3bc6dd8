/*
 * Holds one PointCollection of crossing points per segment, pre-filling an empty collection for
 * each index from 0 to segments minus 1.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Telerik.Windows.Diagrams.Core
{
    public class CrossingsData
    {
        public CrossingsData(int segments)
        {
            this.SegmentCrossings = new List<PointCollection>(segments);
            for (int i = 0; i < segments; i++)
            {
                this.SegmentCrossings.Add(new PointCollection());
            }
        }

        public IList<PointCollection> SegmentCrossings { get; set; }
    }
}

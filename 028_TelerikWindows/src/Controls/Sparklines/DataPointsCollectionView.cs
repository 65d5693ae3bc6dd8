/*
 * Projects a source collection into data points of type T and keeps each point's XValuePath and
 * YValuePath equal to the view's own paths. Changing a path on the view pushes it to every
 * existing item, and items added later receive the current paths as they are projected.
 */
using System.Collections;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls.Sparklines
{
    public class DataPointsCollectionView<T> : ObservableProjectedView<T>, IDataPointsCollectionView<T> where T : SparkDataPoint, new()
    {
        private string xValuePath;
        private string yValuePath;

        public DataPointsCollectionView(IEnumerable sourceCollection)
            : base(sourceCollection)
        {
        }

        public string XValuePath
        {
            get
            {
                return this.xValuePath;
            }
            set
            {
                // Assigning the same path again is ignored, so items are not walked for nothing.
                if (this.xValuePath != value)
                {
                    this.xValuePath = value;
                    this.UpdateXValuePaths();
                }
            }
        }

        public string YValuePath
        {
            get
            {
                return this.yValuePath;
            }
            set
            {
                if (this.yValuePath != value)
                {
                    this.yValuePath = value;
                    this.UpdateYValuePaths();
                }
            }
        }

        /// <summary>
        /// Copies the current paths onto each new item so it matches items already updated.
        /// </summary>
        protected override void OnItemAdded(T addedItem)
        {
            addedItem.XValuePath = this.XValuePath;
            addedItem.YValuePath = this.YValuePath;
        }

        /// <summary>
        /// Walks all items currently in the view.
        /// </summary>
        void UpdateXValuePaths()
        {
            foreach (var item in this)
            {
                item.XValuePath = this.XValuePath;
            }
        }

        void UpdateYValuePaths()
        {
            foreach (var item in this)
            {
                item.YValuePath = this.YValuePath;
            }
        }
    }
}

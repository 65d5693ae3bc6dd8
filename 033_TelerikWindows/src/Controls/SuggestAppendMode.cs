/*
 * Opens the drop-down and appends the highlighted item's text inline. Its index scheme adds a
 * resting position just past the last item.
 */
namespace Telerik.Windows.Controls
{
    internal class SuggestAppendMode : AppendModeBase
    {
        public override bool ShouldOpenDropDown()
        {
            return true;
        }

        /// <summary>
        /// With ItemsCount 3, Down from 2 gives 3, which is kept. Down again gives 4, which wraps
        /// to 0. Up from 0 gives -1, kept as no highlight, and Up from -1 gives -2, which wraps to
        /// 2.
        /// </summary>
        protected override void HighlightIndex(int value)
        {
            if (this.HighlightedIndex != value)
            {
                if (value < this.ItemsCount && value >= 0)
                {
                    this.HighlightedIndex = value;
                }
                else
                {
                    if (value == this.ItemsCount)
                    {
                        this.HighlightedIndex = this.ItemsCount;
                    }
                    else
                    {
                        if (value > this.ItemsCount)
                        {
                            this.HighlightedIndex = 0;
                        }
                        else
                        {
                            if (value == -1)
                            {
                                this.HighlightedIndex = value;
                            }
                            else
                            {
                                if (value < -1)
                                {
                                    this.HighlightedIndex = this.ItemsCount - 1;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}

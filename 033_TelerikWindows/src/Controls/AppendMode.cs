/*
 * Completes the typed text inline without ever opening the drop-down, and wraps the highlight
 * around the ends of the list.
 */
namespace Telerik.Windows.Controls
{
    internal class AppendMode : AppendModeBase
    {
        public override bool ShouldOpenDropDown()
        {
            return false;
        }

        /// <summary>
        /// Out-of-range indexes wrap. With ItemsCount 3, Down from 2 asks for 3 and lands on 0, and
        /// Up from 0 asks for -1 and lands on 2.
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
                    if (value >= this.ItemsCount)
                    {
                        this.HighlightedIndex = 0;
                    }
                    else
                    {
                        if (value <= -1)
                        {
                            this.HighlightedIndex = this.ItemsCount - 1;
                        }
                    }
                }
            }
        }
    }
}

/*
 * Suggest-append mode keeps the drop down open and, unlike plain append mode, lets the highlight
 * rest on index ItemsCount or on -1.
 */
namespace Telerik.Windows.Controls {
    internal class SuggestAppendMode : AppendModeBase {
        public SuggestAppendMode() {
        }

        public override bool ShouldOpenDropDown() {
            return true;
        }

        /// <summary>
        /// With 3 items, Down from 2 gives 3, one past the last, and Down again gives 0. Up from 0
        /// gives -1, and Up again gives 2.
        /// </summary>
        protected override void HighlightIndex(int value) {
            if (this.HighlightedIndex != value) {
                if (value < this.ItemsCount && value >= 0) {
                    this.HighlightedIndex = value;
                } else if (value == this.ItemsCount) {
                    this.HighlightedIndex = this.ItemsCount;
                } else if (value > this.ItemsCount) {
                    this.HighlightedIndex = 0;
                } else if (value == -1) {
                    this.HighlightedIndex = value;
                } else if (value < -1) {
                    this.HighlightedIndex = this.ItemsCount - 1;
                }
            }
        }
    }
}

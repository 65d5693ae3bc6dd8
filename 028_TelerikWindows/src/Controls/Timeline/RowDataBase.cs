/*
 * An abstract row holds an index fixed in the constructor, and each derived row decides through
 * FitItem whether a data item can be placed on it.
 */
namespace Telerik.Windows.Controls.Timeline
{
    internal abstract class RowDataBase
    {
        #region Private fields
        private readonly int rowIndex;
        #endregion

        #region .ctor
        public RowDataBase(int rowIndex)
        {
            this.rowIndex = rowIndex;
        }
        #endregion

        #region Properties
        public int RowIndex
        {
            get
            {
                return this.rowIndex;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Derived rows define the fitting test; the base class gives no default.
        /// </summary>
        internal abstract bool FitItem(TimelineDataItem dataItem);
        #endregion
    }
}

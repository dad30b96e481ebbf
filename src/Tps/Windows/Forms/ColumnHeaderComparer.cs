using System;
using System.Collections;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>
    /// Helper class for sorting columns in alphanumeric order.
    /// </summary>
    class ColumnHeaderComparer : IComparer
    {
        private IComparer _iComp;
        private int _index;
        private SortOrder _order;

        /// <summary>
        /// Initializes an instance of the <see cref="DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeaderComparer"/> class.
        /// </summary>
        /// <param name="index">Index of column that should be sorted.</param>
        /// <param name="comparer">Instance of <see cref="System.Collections.IComparer"/>.</param>
        public ColumnHeaderComparer(int index, IComparer comparer)
            : this(index, comparer, SortOrder.Ascending)
        {
            // Repeats what the chained constructor already assigned; sort order is Ascending.
            _iComp = comparer;
            _index = index;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeaderComparer"/> class.
        /// </summary>
        /// <param name="index">Index of column that should be sorted.</param>
        /// <param name="comparer">Instance of <see cref="System.Collections.IComparer"/>.</param>
        /// <param name="order">The <see cref="SortOrder"/>.</param>
        public ColumnHeaderComparer(int index, IComparer comparer, SortOrder order)
        {
            _iComp = comparer;
            _index = index;
            _order = order;
        }

        #region IComparer Members

        /// <summary>
        /// Compares two objects.
        /// </summary>
        /// <param name="x">One object.</param>
        /// <param name="y">Other object.</param>
        /// <returns>Return value (int) should be zero if both objects are equal.</returns>
        int IComparer.Compare(Object x, Object y)
        {
            int result = 0;

            // With SortOrder.None every pair compares equal, so the list keeps whatever order the
            // sort leaves it in.
            if (_order != SortOrder.None)
            {
                // Both arguments must be ListViewItem with a subitem at _index, or the cast or
                // indexer throws; the texts are compared by the supplied comparer.
                result = _iComp.Compare(((ListViewItem)x).SubItems[_index].Text, ((ListViewItem)y).SubItems[_index].Text);

                if (_order == SortOrder.Descending)
                {
                    // Negation reverses order; a comparer returning int.MinValue would overflow
                    // back to itself.
                    result = -result;
                }
            }

            return result;
        }
        #endregion
    }
}

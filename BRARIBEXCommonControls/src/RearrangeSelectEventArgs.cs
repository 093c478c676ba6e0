using System;
using System.Collections.Generic;

namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// Rearrange select event args.
    /// </summary>
    public class RearrangeSelectEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the RearrangeSelectEventArgs class.
        /// </summary>
        /// <param name="isRearranged">The value of whether the rearrange is needed.</param>
        /// <param name="rearrangeIndex">The collection of rearranged index.</param>
        /// <param name="isSelectd">The value of whether the select index is needed.</param>
        /// <param name="selectIndex">The collection of selected index.</param>
        public RearrangeSelectEventArgs(bool isRearranged, ICollection<int> rearrangeIndex, bool isSelectd, ICollection<int> selectIndex)
        {
            // Each flag says whether its matching index collection is meaningful. Read
            // RearrangeIndex only when IsRearranged is true, and SelectIndex only when IsSelectd
            // is true.
            this.IsRearranged = isRearranged;
            this.RearrangeIndex = rearrangeIndex;
            this.IsSelectd = isSelectd;
            this.SelectIndex = selectIndex;
        }

        /// <summary>
        /// Gets the value of whether the rearranged is needed.
        /// </summary>
        public bool IsRearranged { get; private set; }

        /// <summary>
        /// Gets the rearrange index.
        /// </summary>
        public ICollection<int> RearrangeIndex { get; private set; }

        /// <summary>
        /// Gets the value of whether the select index is needed.
        /// </summary>
        public bool IsSelectd { get; private set; }

        /// <summary>
        /// Gets the select index.
        /// </summary>
        public ICollection<int> SelectIndex { get; private set; }
    }
}

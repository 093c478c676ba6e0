using System;

namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// Simple select event args.
    /// </summary>
    public class SimpleSelectEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the SimpleSelectEventArgs class.
        /// </summary>
        /// <param name="selectIndex">The value of selected index.</param>
        public SimpleSelectEventArgs(int selectIndex)
        {
            // The index is always 0 or greater when raised by SimpleSelectPage, because -1 is
            // filtered out before the event fires.
            this.SelectIndex = selectIndex;
        }

        /// <summary>
        /// Gets the value of selected index.
        /// </summary>
        public int SelectIndex { get; private set; }

        /// <summary>
        /// The selected index under the name the view model reads, as in SelectEventArgs.
        /// </summary>
        public int SelectedIndex { get { return this.SelectIndex; } }
    }
}

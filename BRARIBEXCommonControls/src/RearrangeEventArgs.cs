/*
 * Event data holding a flag for whether a rearrange happened and a collection of Int32 indices,
 * both set once in the constructor and read-only afterwards.
 */
using System;
using System.Collections.Generic;

namespace BRARIBEX.Common.Controls
{
    public class RearrangeEventArgs : EventArgs
    {
        public RearrangeEventArgs(Boolean isRearranged, ICollection<Int32> rearrangeIndex)
        {
            IsRearranged = isRearranged;
            RearrangeIndex = rearrangeIndex;
        }

        public Boolean IsRearranged { get; private set; }
        public ICollection<Int32> RearrangeIndex { get; private set; }
    }
}

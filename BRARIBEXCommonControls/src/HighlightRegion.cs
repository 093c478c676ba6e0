/*
 * Holds one highlight span as a start index and a character count; the constructor stores both
 * without any range or sign check.
 */
using System.Windows;
using System.Windows.Controls;
using BRARIBEX.Common.Controls.Utils;
using Microsoft.Phone.Controls;

namespace BRARIBEX.Common.Controls
{
    public class HighlightRegion
    {
        public HighlightRegion(int beginIndex, int length)
        {
            BeginIndex = beginIndex;
            Length = length;
        }
        public int BeginIndex
        {
            set;
            get;
        }
        public int Length
        {
            set;
            get;
        }
    }
}

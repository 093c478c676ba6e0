/*
 * Recolors one span of a TextBlock's existing text by replacing its content with up to three Runs:
 * plain text before the span, the span in the given brush, and plain text after it. A span that is
 * empty or does not fit inside the text leaves the block unchanged.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BRARIBEX.Common.Controls.Utils
{
    partial class Util
    {
        public static void SetTextHighlight( TextBlock txtBlock, int beginIndex, int length, SolidColorBrush highlightBrush)
        { 
            // validate parameters
            if (beginIndex < 0 || length <= 0) { return; }
            // These checks return early for any span that is not wholly inside the current text.
            int numOfChar = txtBlock.Text.Length;
            if (beginIndex >= numOfChar) { return; }
            // endIndex is inclusive: for "Hello World" with begin 6 and length 5 it is 10, giving
            // the runs "Hello " and a highlighted "World", and no trailing run because 11 is not
            // below 11.
            int endIndex = beginIndex + length - 1;
            if (endIndex < 0 || beginIndex > endIndex || endIndex >= numOfChar) { return;}

            string text = txtBlock.Text;
            Run run = null;
            
            // Clearing Inlines removes the displayed text; it is rebuilt from the copy kept in
            // text.
            txtBlock.Inlines.Clear();

            if (beginIndex > 0)
            {
                // plain text before the keyword
                run = new Run();
                run.Text = text.Substring(0, beginIndex);
                txtBlock.Inlines.Add(run);
            }

            // highlighted keyword: begin index to end index
            run = new Run();
            run.Text = text.Substring(beginIndex, length);
            run.Foreground = highlightBrush;
            txtBlock.Inlines.Add(run);

            if (endIndex + 1 < numOfChar)
            {
                // plain text after the keyword
                run = new Run();
                run.Text = text.Substring(endIndex + 1, numOfChar - endIndex - 1);
                txtBlock.Inlines.Add(run);
            }
        }
    }
}

/*
 * Colors part of a TextBlock's text by rebuilding its inlines into up to three runs, with only the
 * middle one given the highlight brush; clearing restores a single run with no brush of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BRARIBEX.Common.Controls.Utils
{
    internal class TextHighlightUtil
    {
        /// <summary>
        /// set highlight in textblock text
        /// </summary>
        public static void SetTextHighlight(
            TextBlock txtBlock,
            int beginIndex,
            int length,
            SolidColorBrush highlightBrush)
        {
            // Invalid or out-of-range requests return early and leave the existing inlines
            // untouched.
            if (beginIndex < 0 || length <= 0)
            {
                return;
            }

            int nTextLength = txtBlock.Text.Length;

            if (beginIndex >= nTextLength)
            {
                return;
            }

            // endIndex is inclusive: begin 6 and length 5 on Hello world give 10, the last
            // character, so no trailing run is added.
            int endIndex = beginIndex + length - 1;

            // With begin non-negative and length positive, endIndex below begin or below zero
            // happens only when the sum overflows int.
            if (endIndex < 0 || beginIndex > endIndex || endIndex >= nTextLength)
            {
                return;
            }

            // The full text is captured before the inlines are cleared, so each call replaces any
            // earlier highlight instead of adding to it.
            string targetTxt = txtBlock.Text;
            Run run = null;


            //clear all inlines
            txtBlock.Inlines.Clear();

            //the run before highlight
            if (beginIndex > 0)
            {
                run = new Run();
                run.Text = targetTxt.Substring(0, beginIndex);
                txtBlock.Inlines.Add(run);
            }

            //the run of highlight
            run = new Run();
            run.Text = targetTxt.Substring(beginIndex, length);
            run.Foreground = highlightBrush;
            txtBlock.Inlines.Add(run);


            //the run after highlight
            if (endIndex + 1 < nTextLength)
            {
                run = new Run();
                run.Text = targetTxt.Substring(endIndex + 1, nTextLength - endIndex - 1);
                txtBlock.Inlines.Add(run);
            }
        }

        public static void ClearTextHighlight(TextBlock txtBlock)
        {
            // Text is copied before the clear, because clearing the inlines empties it.
            string targetTxt = txtBlock.Text;
            txtBlock.Inlines.Clear();
            Run run = new Run();
            run.Text = targetTxt;
            // The run has no foreground of its own, so the TextBlock's foreground applies again.
            txtBlock.Inlines.Add(run);
        }
    }
}

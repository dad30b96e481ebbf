using System;
using System.Collections;
using System.Drawing;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>
    /// Text layout shared by the command bar and the text box.
    /// </summary>
    internal class TpsAlgorithms
    {
        /// <summary>
        /// Word-wraps text to the width of rect and appends one MeasureStringItem per row to lines.
        /// Rows keep every character: the spaces at a wrap point stay at the end of their row. A
        /// word wider than the row is broken between characters; each row holds at least one.
        /// </summary>
        /// <returns>The widest row and the summed height of the rows; empty for empty text.</returns>
        public SizeF TpsMeasureString(string text, Font font, Rectangle rect, Graphics g, ref ArrayList lines)
        {
            SizeF total = SizeF.Empty;
            if (string.IsNullOrEmpty(text))
            {
                lines.Add(new MeasureStringItem());
                return total;
            }
            int start = 0;
            while (start < text.Length)
            {
                int end = -1;
                int next = start;
                while (next < text.Length)
                {
                    int wordEnd = next;
                    while (wordEnd < text.Length && text[wordEnd] != ' ') wordEnd++;
                    int breakPos = wordEnd;
                    while (breakPos < text.Length && text[breakPos] == ' ') breakPos++;
                    if (g.MeasureString(text.Substring(start, wordEnd - start), font).Width > rect.Width)
                    {
                        if (end < 0)
                        {
                            // The first word does not fit: break it between characters.
                            end = start + 1;
                            while (end < wordEnd && g.MeasureString(text.Substring(start, end + 1 - start), font).Width <= rect.Width) end++;
                        }
                        break;
                    }
                    end = breakPos;
                    next = breakPos;
                }
                string row = text.Substring(start, end - start);
                SizeF size = g.MeasureString(row, font);
                lines.Add(new MeasureStringItem(row, size));
                total.Width = Math.Max(total.Width, size.Width);
                total.Height += size.Height;
                start = end;
            }
            return total;
        }
    }
}

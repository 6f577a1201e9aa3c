/*
 * Draws a positive update count as small red text in the given rectangle, and draws nothing for
 * zero or negative counts.
 */
using Dallevia.Communication;
using Dallevia.MobileControls;
using System.Drawing;

namespace Dallevia.MobileControls
{
    public class UpdatesCount
    {
        public static void Draw(Graphics g, int updates, Rectangle rect)
        {
            if (updates <= 0)
                return;

            using (Font font = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular))
                using (SolidBrush brush = new SolidBrush(Color.Red))
                    g.DrawString(updates.ToString(), font, brush, rect);
        }
    }
}

/*
 * A ScrollingLabel for description text in a small regular sans-serif font, left-aligned, that
 * scrolls to the right. It draws a one-pixel dark gray line along its top edge before the base
 * paints the text.
 */
using System.Drawing;

namespace Dallevia.MobileControls
{
    public class DescriptionLabel : ScrollingLabel
    {
        public DescriptionLabel()
            : base()
        {
            // Moves the text 2 scaled units down so it starts below the top line.
            this.TextOffset = Utils.ScaleY(2);
            base.ScrollDirection = ScrollDirection.Right;
            this.Font = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular);
            base.Format.Alignment = StringAlignment.Near;
        }

        protected override void OnDrawControl(Graphics g)
        {
            using (Pen p = new Pen(Color.DarkGray, Utils.ScaleY(1)))
                g.DrawLine(p, Utils.ScaleX(0), Utils.ScaleY(0), Width, Utils.ScaleY(0));

            base.OnDrawControl(g);
        }
    }
}

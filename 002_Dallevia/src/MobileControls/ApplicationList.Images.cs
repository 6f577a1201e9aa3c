using System;
using System.Drawing;

namespace Dallevia.MobileControls
{
    public partial class ApplicationList
    {
        private delegate void DrawItemImageHandler(ApplicationListItem Item, Bitmap Image);

        /// <summary>
        /// Draws an application's icon in its icon box, or an ad's banner fitted in its row. Called
        /// from the download threads, so the drawing is handed to the list's own thread.
        /// </summary>
        internal void DrawItemImage(ApplicationListItem Item, Bitmap Image)
        {
            if (Image == null || IsDisposed)
                return;

            if (InvokeRequired)
            {
                BeginInvoke(new DrawItemImageHandler(DrawItemImage), Item, Image);
                return;
            }

            if (!_Items.Contains(Item) || ControlsGraphics == null)
                return;

            Rectangle rect;
            if (Item.Type == ItemType.Ad)
            {
                rect = ImageAd.FitToRectangle(new Rectangle(0, Item.Top, Width, Item.Height - Utils.ScaleY(4)), Image);
                Item.ImageRect = rect;
            }
            else
            {
                rect = _IconRect;
                rect.Y += Item.Top;
            }

            Item.HasImage = true;
            ControlsGraphics.DrawImage(Image, rect);
            DrawItem(Item);
            Repaint(false);
        }

        /// <summary>
        /// The queued images are all drawn: the list is shown again.
        /// </summary>
        private void _ImageDownloader_Finished()
        {
            if (!IsDisposed && IsHandleCreated)
                BeginInvoke(new CustomEventHandler(Refresh));
        }
    }
}

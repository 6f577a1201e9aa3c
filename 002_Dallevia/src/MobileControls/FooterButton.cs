/*
 * A footer tab button that draws a centred icon above its caption, treating the icon's top-left
 * pixel colour as transparent. The My Apps button also gets a new-updates badge. Setting Image
 * disposes the previous bitmap, so releasing the button clears Image to free it.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Drawing.Imaging;

using Dallevia.Communication;

#endregion

namespace Dallevia.MobileControls
{
	public class FooterButton : Button
	{
		#region Sub Types

		public enum ButtonType { ShowCase, Categories, Search, MyApps }

		#endregion

		#region Properties

		private ButtonType _Type;
		private Bitmap _Image;
		private Color _TransparentKey;

		public Bitmap Image
		{
			get { return _Image; }
			set
			{
				Utils.DisposeObject(_Image);

				_Image = value;

				if (_Image != null)
				{
					// The top-left pixel becomes the colour key used when drawing.
					_TransparentKey = _Image.GetPixel(0, 0);

					this.Repaint();
					this.Invalidate();
				}
			}
		}



		public FooterButton.ButtonType Type
		{
			get { return _Type; }
			set { _Type = value; }
		}

		#endregion

		public FooterButton()
		{
			CanGetFocus = false;
			Font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);
		}

		protected override void OnDrawControl(Graphics g)
		{
			Rectangle textRect = new Rectangle();

			// Draw image
			if (_Image != null)
			{
				int scale = 1;

				// An icon taller than the button is drawn at half size; for example, a 48 by 48
				// icon in a 40-pixel-high button is drawn 24 by 24.
				if (_Image.Height > this.Height)
					scale = 2;

				textRect.Width = _Image.Width / scale;
				textRect.Height = _Image.Height / scale;
				textRect.X = this.Width / 2 - textRect.Width / 2;
				textRect.Y = Utils.ScaleY(1);

				// Pressed shifts both the icon and the caption down by one pixel.
				if (this.Pressed)
					textRect.Y += 1;

				ImageAttributes attr = new ImageAttributes();
				attr.SetColorKey(_TransparentKey, _TransparentKey);

				g.DrawImage(_Image, textRect,
							0, 0,
							_Image.Width, _Image.Height,
							GraphicsUnit.Pixel,
							attr);
				attr.Dispose();
			}

			// Draw text
			if (!String.IsNullOrEmpty(this.Text))
			{
				textRect = this.ClientRectangle;
				textRect.Y = textRect.Height - Utils.ScaleY(22);

				if (this.Pressed)
					textRect.Y += 1;

				using (SolidBrush brush = new SolidBrush(Color.FromArgb(66, 105, 115)))
					g.DrawString(this.Text, this.Font, brush, textRect, this.Format);

				// The badge is drawn only when the button has text.
				if (Type == ButtonType.MyApps)
				{
					Rectangle rect = new Rectangle(this.Width - Utils.ScaleX(10), Utils.ScaleY(2), Utils.ScaleX(10), Utils.ScaleY(10));
					UpdatesCount.Draw(g, Session.Current.NewUpdates, rect);
				}
			}
		}

		protected override void ReleaseManagedResources()
		{
			// Going through the setter disposes the current image.
			this.Image = null;
			base.ReleaseManagedResources();
		}
	}
}

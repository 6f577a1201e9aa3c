/*
 * Shows one image ad in a PictureBox-derived control and fetches it off the UI thread. Next starts
 * a worker thread running LoadAd, which asks the session's ads provider for an ad and passes any
 * non-empty result to ShowAd to set Image on the control's thread. The fetched ad stays in _ad,
 * which painting, clicking and disposal all read. The static helpers scale a bitmap to fit a
 * rectangle, keep its aspect ratio, center it and draw it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using Dallevia.Communication;
using Dallevia.Communication.Ads;

namespace Dallevia.MobileControls
{
	public class ImageAd : PictureBox
	{
		#region Fields and properties

		private string _keywords = "";
		/// <summary>
		/// Last fetched ad: null until the first fetch returns, and replaced by every later fetch.
		/// </summary>
		private ImageAdResult _ad;
		private int _width;
		private bool _loaded;

		#endregion

		#region Main methods

		public void Next()
		{
			Next(_keywords);
		}
		public void Next( string Keywords )
		{
			// _loaded makes a second Next call do nothing while a fetch is running. The fetch clears
			// it when it ends, also when it throws.
			if( _loaded )
				return;
			_loaded = true;
			_keywords = Keywords;
			new Thread(new ThreadStart(LoadAd)).Start();
		}

		#endregion

		#region Constructors

		public ImageAd() : base( )
		{
			Name = "pbImageAd";
		}

		#endregion

		#region Helper methods (and declarations)

		private void LoadAd()
		{
			try
			{
				if( IsDisposed )
					return;
				_ad = Session.Current.AdsProvider.GetImageAd();
				if( !_ad.IsEmpty )
					ShowAd();
				_loaded = false;
			}
			catch { _loaded = false; }
		}
		private void ShowAd()
		{
			try
			{
				if( IsDisposed )
					return;
				// LoadAd runs on a worker thread, so ShowAd calls itself again on the control's
				// thread before the Image setter runs.
				if( InvokeRequired )
					Invoke( new CustomEventHandler( ShowAd ) );
				else
					Image = _ad.Image;
			} 
			catch {}
		}

		#endregion

		#region Event handling

		protected override void OnResize()
		{
			_width = Width;
			base.OnResize ();
		}

		protected override void OnDrawControl(Graphics g)
		{
			if( !IsDisposed )
				Draw( g, ClientRectangle, Image, false ); 
		}

		protected override void ReleaseManagedResources()
		{
			Utils.DisposeObject( _ad );
			base.ReleaseManagedResources ();
		}

		protected override void OnClick(EventArgs e)
		{
			// Only absolute http or https addresses are opened. An empty ad or any other scheme
			// only raises the normal click.
			if( _ad != null && !_ad.IsEmpty && IsWebLink( _ad.ActionUrl ) )
				Process.Start( _ad.ActionUrl, null );
			base.OnClick (e);
		}

		private static bool IsWebLink( string url )
		{
			try
			{
				Uri uri = new Uri( url );
				return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
			}
			catch
			{
				return false;
			}
		}

		#endregion

		#region Image Helpers

		public static Rectangle FitToRectangle( Rectangle destRect, Bitmap imageAd )
		{
			Rectangle srcRect = new Rectangle( 0, 0, imageAd.Width, imageAd.Height );
			Rectangle newRect = destRect;
			// Fits the width first, using integer math. For example, a 400x100 image in a 200x100
			// rect gets height 100*200/400 = 50, then Y moves down by 100/2 - 50/2 = 25.
			newRect.Height = srcRect.Height * destRect.Width / srcRect.Width;
			// If the result is too tall, the height is fitted instead. For example, a 100x200
			// image in a 200x100 rect gets width 100*100/200 = 50, and X moves right by 100 - 25 =
			// 75.
			if( newRect.Height > destRect.Height )
			{
				newRect.Width = srcRect.Width * destRect.Height / srcRect.Height;
				newRect.Height = destRect.Height;
			}
			if( newRect.Width < destRect.Width )
				newRect.X += destRect.Width / 2 - newRect.Width / 2;
			if( newRect.Height < destRect.Height )
				newRect.Y += destRect.Height / 2 - newRect.Height / 2;

			return newRect;
		}

		public static void Draw( Graphics g, Rectangle destRect, Bitmap imageAd, bool drawOutline )
		{
			if( imageAd != null )
			{
				Rectangle srcRect = new Rectangle( 0, 0, imageAd.Width, imageAd.Height );
				Rectangle newRect = FitToRectangle( destRect, imageAd );
				g.DrawImage( imageAd, newRect, srcRect, GraphicsUnit.Pixel );
				if( drawOutline )
				{
					using( Pen ImageBorder = new Pen( Color.Black ) )
						g.DrawRectangle( ImageBorder, new Rectangle( 0, 0, destRect.Width-1, destRect.Height-1 ) );
				}
			}
		}

		#endregion
	}
}

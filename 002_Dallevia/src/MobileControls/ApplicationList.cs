/*
 * Shows a paged, owner-drawn list of applications, with page links and ad rows, on top of
 * SmoothListBox. Load turns an ApplicationsList into rows: an optional previous-page link, the
 * applications with up to two ad rows mixed in, and an optional next-page link. It then repaints,
 * hands application and ad rows to a background downloader for their images, and starts a separate
 * thread that fills the ad rows with image ads. OnResize computes row-relative layout rectangles
 * once, and DrawItem shifts copies of them by each row's Top. Clicking a page link changes
 * CurrentPage and raises the data request, while clicking an application raises ItemClicked on the
 * UI thread.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using Dallevia.Communication;
using Dallevia.Communication.Ads;

namespace Dallevia.MobileControls
{
    public partial class ApplicationList : SmoothListBox
    {
        /// <summary>
        /// Raised through Invoke when an application row is clicked; ReleaseManagedResources clears
        /// its subscribers.
        /// </summary>
        public event ApplicationListItemEventHandler ItemClicked;

        #region Class variables and Props
        /// <summary>
        /// Layout rectangles measured from a row's top edge; OnResize sets them and DrawItem
        /// offsets copies of them for each row.
        /// </summary>
        private Rectangle _ItemRect;
        private Rectangle _IconRect;
        private Rectangle _TitleRect;
        private Rectangle _SummaryRect;
        private Rectangle _StarsRect;

        private StringFormat _ItemFormat;
        private StringFormat _ItemFormatSummary;
        private Font _ItemFontSummary;

        private Bitmap _StarImage;

        /// <summary>
        /// Created in InitializeControls; each Load stops it and then refills its queue.
        /// </summary>
        private ApplicationListImageDownloader _ImageDownloader;
        /// <summary>
        /// Set by Load(Data, Keywords) and passed to every ad row built by that and later loads.
        /// </summary>
        private string _Keywords;

        private ImageAdResult _ImageAd1;
        private ImageAdResult _ImageAd2;
        
        public Font ItemFontSummary
        {
            get { return _ItemFontSummary; }
            // Replacing the font disposes the previous one, so no caller may keep using the old
            // font; assigning null only releases it, which ReleaseManagedResources relies on. The
            // two StringFormat setters below follow the same rule.
            set
            {
                if (_ItemFontSummary != null)
                {
                    _ItemFontSummary.Dispose();
                    _ItemFontSummary = null;
                }
                _ItemFontSummary = value;
            }
        }

        public StringFormat ItemFormatSummary
        {
            get { return _ItemFormatSummary; }
            private set
            {
                if (_ItemFormatSummary != null)
                {
                    _ItemFormatSummary.Dispose();
                    _ItemFormatSummary = null;
                }
                _ItemFormatSummary = value;
            }
        }

        public StringFormat ItemFormat
        {
            get { return _ItemFormat; }
            private set
            {
                if (_ItemFormat != null)
                {
                    _ItemFormat.Dispose();
                    _ItemFormat = null;
                }
                _ItemFormat = value;
            }
        }

        public Size IconSize
        {
            get { return _IconRect.Size; }
        }

        public Bitmap StarImage
        {
            get { return _StarImage; }
            // Not disposed on replacement; ReleaseManagedResources disposes whatever image is set
            // at release time.
            set { _StarImage = value; }
        }
        #endregion Class variables and Props

        #region Constructors
        public ApplicationList()
        {
            this.Name = "lbApplications";

            ItemFormat = new StringFormat();
            ItemFormat.LineAlignment = StringAlignment.Center;

            ItemFormatSummary = new StringFormat();
            ItemFormatSummary.Alignment = StringAlignment.Near;
            ItemFormatSummary.LineAlignment = StringAlignment.Near;
            // NoClip lets summary text that overhangs IRSummary still show instead of being cut at
            // the rectangle's edge.
            ItemFormatSummary.FormatFlags = StringFormatFlags.NoClip;

            this.Font = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Bold);
            ItemFontSummary = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular);
            
        }
        #endregion Constructors

        protected override void InitializeControls()
        {
            _ImageDownloader = new ApplicationListImageDownloader();
            // Finished is raised on the downloader's worker thread, so its handler runs off the UI
            // thread.
            _ImageDownloader.Finished += new CustomEventHandler(_ImageDownloader_Finished);

            base.InitializeControls();
        }

        protected override void ReleaseManagedResources()
        {
            ItemClicked = null;

            Utils.DisposeObject(_ImageDownloader);
            Utils.DisposeObject(StarImage);
            ItemFontSummary = null;
            ItemFormat = null;
            ItemFormatSummary = null;
            Utils.DisposeObject(Font);

            base.ReleaseManagedResources();
        }

        #region Draw controls
        /// <summary>
        /// Example, if ScaleX and ScaleY return their argument and Width is 240: the icon is 32x32
        /// at (6,7). The stars strip is 60x12 at x 240-60-2 = 178, y 3, so its bottom is 15. The
        /// title starts at 38+7 = 45, is 15+2 = 17 high and 240-45-60-7 = 128 wide, so it stops
        /// before the stars. The summary starts at y 2+17+1 = 20 and is 193 wide; DrawItem sets the
        /// row and summary heights per item.
        /// </summary>
        protected override void OnResize()
        {
            _ItemRect.X = 0;
            _ItemRect.Y = 0;
            _ItemRect.Width = Width;

            _IconRect.X = Utils.ScaleX(6);
            _IconRect.Y = Utils.ScaleY(7);
            _IconRect.Width = Utils.ScaleX(32);
            _IconRect.Height = Utils.ScaleY(32);

            _StarsRect.Y = Utils.ScaleY(3);
            _StarsRect.Width = Utils.ScaleX(60);
            _StarsRect.X = _ItemRect.Width - _StarsRect.Width - Utils.ScaleX(2);
            _StarsRect.Height = Utils.ScaleY(12);

            _TitleRect.X = _IconRect.Right + Utils.ScaleX(7);
            _TitleRect.Y = Utils.ScaleY(2);
            _TitleRect.Height = _StarsRect.Bottom + Utils.ScaleY(2);
            _TitleRect.Width = _ItemRect.Width - _TitleRect.X - _StarsRect.Width - Utils.ScaleX(7);

            _SummaryRect.X = _TitleRect.X;
            _SummaryRect.Y = _TitleRect.Bottom + Utils.ScaleY(1);
            _SummaryRect.Width = _ItemRect.Width - _TitleRect.X - Utils.ScaleX(2);

            base.OnResize();
        }

        protected override void DrawItem(object item)
        {
            // Only rows still in _Items are drawn, and anything that is not an ApplicationListItem
            // is skipped.
            int idx = this._Items.IndexOf(item);
            if (idx > -1)
            {
                ApplicationListItem item1 = item as ApplicationListItem;
                if (item1 == null)
                    return;

                Rectangle IR = this._ItemRect;
                Rectangle IRIcon = this._IconRect;
                Rectangle IRTitle = this._TitleRect;
                Rectangle IRSummary = this._SummaryRect;
                Rectangle IRStars = this._StarsRect;

                // Only the local copies move down by the row's Top, so the fields stay
                // row-relative for the next row.
                IR.Y = IR.Y + item1.Top;
                IRIcon.Y = IRIcon.Y + item1.Top;
                IRTitle.Y = IRTitle.Y + item1.Top;
                IRSummary.Y = IRSummary.Y + item1.Top;
                IRStars.Y = IRStars.Y + item1.Top;
                IR.Height = item1.Height - Utils.ScaleY(4);
                // _SummaryRect.Top is still row-relative here, so the summary takes the row height
                // minus its own offset and a bottom margin of ScaleY(8).
                IRSummary.Height = IR.Height - _SummaryRect.Top - Utils.ScaleY(8);

                // Erase background
                using (Brush brush = new SolidBrush(this.ForeColor))
                {
                    using (Brush brushBKG = new SolidBrush(idx == _FocusedItem ? Color.Silver : this.BackColor))
                    {

                        // The row is filled except for its image area, so an icon or ad image
                        // already drawn by DrawImage is not painted over. Ad rows exclude the
                        // item's own ImageRect instead of the fixed icon slot, and the focused row
                        // is filled silver.
                        Region IRmarked = new Region(IR);
                        if (item1.HasImage)
                        {
                            if (item1.Type != ItemType.Ad)
                            {
                                IRmarked.Exclude(IRIcon);
                            }
                            else
                            {
                                IRmarked.Exclude(item1.ImageRect);
                            }
                        }
                        this.ControlsGraphics.FillRegion(brushBKG, IRmarked);
                        IRmarked.Dispose();
                    }

                    // Draw content
                    switch (item1.Type)
                    {
                        case ItemType.PreviousPageLink:
                        case ItemType.NextPageLink:
                            using (StringFormat sf = new StringFormat())
                            {
                                sf.Alignment = StringAlignment.Center;
                                sf.LineAlignment = StringAlignment.Center;

                                string title = "";
                                if (item1.Type == ItemType.PreviousPageLink)
                                    title = "<<         Previous page          ";
                                else
                                    title = "            Next page           >>";

                                using (Font f = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Bold))
                                    this.ControlsGraphics.DrawString(title, f, brush, IR, sf);
                            }
                            break;
                        case ItemType.Application:

                            // Until an icon arrives, the icon slot shows the row's running number.
                            if (!item1.HasImage)
                                this.ControlsGraphics.DrawString(item1.RowNum.ToString(), this.ItemFontSummary,
                                    brush, IRIcon, this.ItemFormatSummary);

                            // Draw icon frame
                            using (Pen pen = new Pen(Color.Silver))
                                    this.ControlsGraphics.DrawRectangle(pen, IRIcon);

                            // Rating is rounded to whole stars: 3.6 gives 4, and because
                            // Math.Round rounds halves to even, 2.5 gives 2.
                            if(StarImage != null)
                            StarsPanel.DrawStars(this.ControlsGraphics, (int)Math.Round(item1.Rating), IRStars, StarImage);
                                    
                            this.ControlsGraphics.DrawString(item1.Title, Font, brush, IRTitle, ItemFormat);

                            // Rows flagged NewUpdate get a coloured border, one pixel narrower so
                            // its right edge stays inside the row.
                            if (item1.NewUpdate)
                            {
                                // Draw border
                                IR.Width -= Utils.ScaleX(1);
                                using (Pen pen1 = new Pen(Color.FromArgb(234,160,138), Utils.ScaleX(1)))
                                    this.ControlsGraphics.DrawRectangle(pen1, IR);
                            }


                            // Draw summary
                            this.ControlsGraphics.DrawString(item1.Summary, this.ItemFontSummary,
                                brush, IRSummary, this.ItemFormatSummary);

                            break;
                        // Ad rows draw no text here; their content comes from the item.DrawImage
                        // calls in AdsAsyncThread.
                        case ItemType.Ad:
                            break;
                    }

                    // Draw Line
                    {
                        // Draw shadow line
                        if (item1.RowNum > 1 || item1.Type != ItemType.PreviousPageLink)
                            using (Pen penShadow = new Pen(Color.DarkGray, Utils.ScaleY(1)))
                                this.ControlsGraphics.DrawLine(penShadow, IR.Left + Utils.ScaleX(5), IR.Top - Utils.ScaleY(2),
                                    IR.Right - Utils.ScaleX(4), IR.Top - Utils.ScaleY(2));

                        // Draw light line
                        if (item1.RowNum > 1 || item1.Type != ItemType.PreviousPageLink)
                            using (Pen penLight = new Pen(Color.White, Utils.ScaleY(1)))
                                this.ControlsGraphics.DrawLine(penLight, (IR.Left + Utils.ScaleX(5)), IR.Top - Utils.ScaleY(1),
                                    (IR.Right - Utils.ScaleX(4)), IR.Top - Utils.ScaleY(1));
                    }
                }
            }
        }
        #endregion Draw Controls

        #region Load data
        /// <summary>
        /// Page links move CurrentPage first and then request that page through OnDataRequested,
        /// which the owning form answers by loading new data. An ad row opens its Title only after
        /// the ad thread has replaced it with an http action URL. The base handler runs after these
        /// for every click.
        /// </summary>
        protected override void OnItemClicked(object Item)
        {
            ApplicationListItem item = Item as ApplicationListItem;
            if (item != null)
            {
                switch (item.Type)
                {
                    case ItemType.PreviousPageLink:
                        OnDataRequested(--CurrentPage);
                        break;
                    case ItemType.Application:
                        if (this.ItemClicked != null)
                            this.Invoke(ItemClicked, new object[] { item});
                        break;
                    case ItemType.NextPageLink:
                        OnDataRequested(++CurrentPage);
                        break;
                    case ItemType.Ad:

                        if (!String.IsNullOrEmpty(item.Title) && item.Title.StartsWith("http"))
                            System.Diagnostics.Process.Start(item.Title, null);

                        break;
                }
            }
            base.OnItemClicked(Item);
        }

        /// <summary>
        /// Keywords are stored before Load(Data) so the ad rows it builds get them; plain Load
        /// keeps the last keywords it was given.
        /// </summary>
        public void Load(object Data, string Keywords)
        {
            _Keywords = Keywords;
            Load(Data);
        }

        public override void Load(object Data)
        {
            ApplicationsList al = Data as ApplicationsList;
            if (al == null)
                return;

            // Stopping empties the downloader queue, so no image meant for an old row lands on the
            // new page.
            if (this._ImageDownloader != null)
                _ImageDownloader.Stop();

            this._Items.Clear();
            this.CurrentPage = al.Page;

            // Insert previouse page link
            if (!al.IsFirstPage)
                this._Items.Add(new ApplicationListItem(ItemType.PreviousPageLink, this));

            // Row numbers continue across pages, and each page reserves ItemsOnPage + 2 numbers
            // for its applications and two ads. With 20 items, page 1 starts at 0: the first ad
            // gets 1, the first app 2, apps run to 10, the second ad gets 11 before the tenth app
            // (12), and the last app gets 22. Page 2 starts at (2-1)*22 = 22, so its first ad is
            // 23. A page with fewer than 10 items gets only one ad.
            int idx = (al.Page - 1) * (al.ItemsOnPage + 2);
            int idxStarting = idx;
            foreach (ApplicationInfo info in al.Items)
            {
                if (idx - idxStarting == 0 || idx - idxStarting == 10)
                    this._Items.Add(new ApplicationListItem(ItemType.Ad, ++idx, this._Keywords, this));
                this._Items.Add(new ApplicationListItem(info, ++idx, this));
            }

            if (!al.IsLastPage)
                this._Items.Add(new ApplicationListItem(ItemType.NextPageLink, this));

            // Focus starts on the first row, or is -1 when the page produced no rows.
            if (_Items.Count > 0)
                _FocusedItem = 0;
            else
                _FocusedItem = -1;
            
            // Painting state is reset and the screen captured, repainted and refreshed, so the new
            // rows show before any icon or ad arrives.
            IsPainted = false;
            this.SetControlAreaBounds();
            this.CaptureScreen(true);
            this.Repaint(true);
            this.Refresh();

            // Icons and ads are loaded only after the list is on screen, each on another thread.
            LoadIconsAsync();
            LoadAdsAsync();
        }

        private void LoadIconsAsync()
        {
            // Only application and ad rows have images to fetch; page links are left out.
            foreach (ApplicationListItem item in this._Items)
                switch (item.Type)
                {
                    case ItemType.Application:
                    case ItemType.Ad:
                        _ImageDownloader.AddToQueue(item);
                        break;
                }
        }

        /// <summary>
        /// Runs on its own thread. It waits one second, then fills at most the first two ad rows
        /// with image ads. Any exception is swallowed, so a failed ad load leaves the rows blank.
        /// It reads the rows of the page it was started for, which a later Load leaves alone.
        /// </summary>
        private void AdsAsyncThread(object Rows)
        {
            System.Collections.Generic.List<object> items = (System.Collections.Generic.List<object>)Rows;
            if (items.Count == 0)
                return;

            Thread.Sleep(1000);

            try
            {
                int cnt = 0;
                // Holds the indices of the first two ad rows in the snapshot, or -1 where there is
                // none; the loop stops once two are found, so cnt never goes past the array.
                int[] ads = new int[] { -1, -1 };

                for (int i = 0; i < items.Count; i++)
                {
                    ApplicationListItem item = items[i] as ApplicationListItem;
                    if (item != null && item.Type == ItemType.Ad)
                        ads[cnt++] = i;
                    if (cnt > 1)
                        break;
                }

                for (int i = 0; i < 2; i++)
                {
                    if (ads[i] != -1)
                    {
                        // A separate ad is requested for each ad row, and an empty result leaves
                        // that row unchanged.
                        _ImageAd1 = Session.Current.AdsProvider.GetImageAd();

                        if (!_ImageAd1.IsEmpty)
                        {
                            ApplicationListItem item = items[ads[i]] as ApplicationListItem;
                            // Storing the action URL in Title is what lets OnItemClicked open it
                            // for ad rows.
                            item.Title = _ImageAd1.ActionUrl;
                            item.DrawImage(_ImageAd1.Image);
                        }
                    }

                }
            }
            catch { }
        }

        private void LoadAdsAsync()
        {
            // Each Load starts a new thread, so an earlier one may still be filling rows of its
            // own, older snapshot.
            Thread thread = new Thread(AdsAsyncThread);
            thread.Start(new System.Collections.Generic.List<object>(this._Items));
        }
        #endregion Load data

        #region Pause, resume controls
        /// <summary>
        /// Called by the owning form when it is deactivated; halts icon downloads but keeps the
        /// queue.
        /// </summary>
        public virtual void Pause()
        {
            if(_ImageDownloader != null)
        	    _ImageDownloader.Pause();
        }

        /// <summary>
        /// Continues downloading from where it stopped and gives the list focus again.
        /// </summary>
        public virtual void Resume()
        {
            if(_ImageDownloader != null)
            _ImageDownloader.Resume();
            this.Focus();
        }
        #endregion Pause, resume controls
    }
}

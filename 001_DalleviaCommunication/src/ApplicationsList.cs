/*
 * Keeps one page of application entries from a remote service and fetches it again only when
 * needed. Browse records the wanted page. Browse and Items call Sync when the cached page is stale
 * or is not the requested one. Sync calls the subclass's Get, which hands the server's reply to
 * ParseData, and then stamps the sync time. Desync empties the list and clears the timestamp, so
 * the next access fetches again.
 */
namespace Dallevia.Communication
{
    using Dallevia.Communication.Data;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public abstract class ApplicationsList : RemoteObject
    {
        protected List<ApplicationInfo> _Items;
        protected int _Pages;
        protected int _Page;
        protected int _ItemsOnPage;
        /// <summary>
        /// Page the caller asked for; InSync compares it with _Page, so a mismatch forces a fetch.
        /// </summary>
        protected int _RequestedPage;
        protected int _TotalItems;

        public ApplicationsList()
        {
            this._Items = new List<ApplicationInfo>();
            this._RequestedPage = 1;
            this._Page = 1;
        }

        public void Browse(int Page)
        {
            // Stored before the check, so InSync turns false whenever Page differs from the last
            // loaded page, and Sync fetches the new page.
            this._RequestedPage = Page;
            if (!this.InSync)
            {
                this.Sync();
            }
        }

        public override void Desync()
        {
            this._Items.Clear();
            base.Desync();
        }

        protected abstract void Get(int Page);
        protected void Get()
        {
            this.Get(this._RequestedPage);
        }

        internal virtual void ParseData(Data.ApplicationsListData Data)
        {
            // StringToInt turns missing or malformed counts into 0, so a reply without a readable
            // ItemsOnPage gives an empty list even when Items has entries; null entries are
            // skipped.
            this._ItemsOnPage = StringToInt(Data.ItemsOnPage);
            this._Page = StringToInt(Data.Page);
            this._Pages = StringToInt(Data.Pages);
            this._TotalItems = StringToInt(Data.TotalItems);
            this._Items.Clear();
            if (this._ItemsOnPage > 0)
            {
                foreach (ApplicationInfoData Item in Data.Items)
                {
                    if (Item != null)
                    {
                        this._Items.Add(new ApplicationInfo(Item));
                    }
                }
            }
        }

        public override void Sync()
        {
            try
            {
                // Get is retried once after a WebException. A second failure propagates and
                // base.Sync is skipped, so the list stays out of sync.
                this.Get();
            }
            catch (System.Net.WebException)
            {
                this.Get();
            }
            base.Sync();
        }

        public override bool IsConsistent
        {
            get
            {
                return true;
            }
        }

        public bool IsFirstPage
        {
            get
            {
                // True on page 1, when there are no pages, or past the end; e.g. Page 3 with Pages
                // 2 counts as both first and last.
                return ((this.Page == 1) || ((this.Pages == 0) || (this.Page > this.Pages)));
            }
        }

        public bool IsLastPage
        {
            get
            {
                return ((this.Pages == this.Page) || ((this.Pages == 0) || (this.Page > this.Pages)));
            }
        }

        public List<ApplicationInfo> Items
        {
            get
            {
                if (!this.InSync)
                {
                    this.Sync();
                }
                return this._Items;
            }
        }

        public override bool InSync
        {
            get
            {
                // If the server answers with a page other than the requested one, this stays false
                // and every Items read fetches again.
                return (base.InSync && (this._Page == this._RequestedPage));
            }
        }

        public int ItemsOnPage
        {
            get
            {
                return this._ItemsOnPage;
            }
        }

        public int Page
        {
            get
            {
                return this._Page;
            }
        }

        public int Pages
        {
            get
            {
                return this._Pages;
            }
        }

        public int TotalItems
        {
            get
            {
                return this._TotalItems;
            }
        }
    }
}

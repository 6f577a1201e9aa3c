/*
 * Pages through the reviews of one application fetched from the web service. Browse records the
 * requested name and page. InSync holds only while the last parsed reply matches that request, so
 * changing either leads to Sync. Sync calls Get, retrying once after a WebException, and ParseData
 * refills the list. Reading Items also syncs when needed. PostReview sends a new review
 * independently of any instance.
 */
using System;
using System.Collections.Generic;

using Dallevia.IO;
using Dallevia.Communication.Data;

namespace Dallevia.Communication
{
    public class ApplicationReviews : RemoteObject
    {

        #region Private stuff

        /// <summary>
        /// The requested page and name. InSync compares the parsed page and name against these.
        /// </summary>
        protected int _RequestedPage = 1;
        protected string _RequestedUniqueName = string.Empty;

        /// <summary>
        /// Taken from the first review in the last reply; empty when that reply held no reviews.
        /// </summary>
        private string _SoftwareUniqueName;
        private int _Pages;
        private int _Page;
        private int _ItemsOnPage;
        private int _TotalItems;
        private System.Collections.Generic.List<ReviewDetails> _Items;

        #endregion

        #region Properties

        public bool IsFirstPage
        {
            // Also true when there are no pages or the page is past the end; e.g. page 3 of 2
            // counts as both first and last.
            get { return Page == 1 || Pages == 0 || Page > Pages; }
        }

        public bool IsLastPage
        {
            get { return Pages == Page || Pages == 0 || Page > Pages; }
        }

        public int Pages
        {
            get { return _Pages; }
        }

        public int Page
        {
            get { return _Page; }
        }

        public int ItemsOnPage
        {
            get { return _ItemsOnPage; }
        }

        public int TotalItems
        {
            get { return _TotalItems; }
        }

        public List<ReviewDetails> Items
        {
            get
            {
                // Reading Items can send a request when the requested page or name differs from
                // what was last parsed.
                if(!InSync)
                {
                    Sync();
                }

                return _Items;
            }
        }

        #endregion

        #region Constructor

        private ApplicationReviews()
        {
            this._Items = new System.Collections.Generic.List<ReviewDetails>();
        }

        internal ApplicationReviews(string SoftwareUniqueName) : this() { this._RequestedUniqueName = SoftwareUniqueName; }

        /// <summary>
        /// Builds the list from reviews embedded in another reply. The requested page stays 1.
        /// </summary>
        internal ApplicationReviews(string SoftwareUniqueName, ReviewsListData Data) : this(SoftwareUniqueName) { this.ParseData(Data); }

        #endregion

        #region Public methods

        /// <summary>
        /// Nothing is fetched when the page and name already match the last reply.
        /// </summary>
        public void Browse(string SoftwareUniqueName, int Page)
        {
            this._RequestedPage = Page;
            this._RequestedUniqueName = SoftwareUniqueName;
            if(!InSync)
            {
                Sync();
            }
        }

        #endregion

        #region Protected methods

        protected void Get()
        {
            this.Get(_RequestedPage, _RequestedUniqueName);
        }

        protected void Get(int Page, string UniqueName)
        {
            WebService.Request.Parameters.Add("auth-token", Session.Current.AuthorizationToken);
            WebService.Request.Parameters.Add("unique_name", UniqueName);
            WebService.Request.Parameters.Add("page", Page.ToString());
            WebService.Request.Send(Constants.RequestURLs.ApplicationReviews);

            this.ParseData(WebService.Request.Result as ReviewsListData);
        }

        public override void Sync()
        {
            if(string.IsNullOrEmpty(Session.Current.AuthorizationToken))
            {
                throw new System.ArgumentNullException("auth-token");
            }

            try
            {
                this.Get();
            }
            catch(System.Net.WebException)
            {
                // A second WebException propagates, and base.Sync is not reached.
                this.Get();
            }
            base.Sync();
        }

        public override void Desync()
        {
            // Desync empties the list along with the base state.
            _Items.Clear();
            base.Desync();
        }

        public override bool InSync
        {
            get
            {
                return
                    base.InSync
                    &&
                    _Page == _RequestedPage
                    &&
                    _SoftwareUniqueName == _RequestedUniqueName
                    ;
            }
        }

        public override bool IsConsistent
        {
            get
            {
                // Not supported for reviews; reading it throws.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Paging counts are read first. Items are read only when ItemsOnPage is positive, and null
        /// entries are skipped.
        /// </summary>
        private void ParseData(ReviewsListData Data)
        {
            this._ItemsOnPage = StringToInt(Data.ItemsOnPage);
            this._Page = StringToInt(Data.Page);
            this._Pages = StringToInt(Data.Pages);
            this._TotalItems = StringToInt(Data.TotalItems);

            this._SoftwareUniqueName = string.Empty;
            this._Items.Clear();
            if(this._ItemsOnPage > 0)
            {
                foreach(ReviewDetailsData item in Data.Items)
                {
                    if(item != null)
                    {
                        this._Items.Add(new ReviewDetails(item));

                        if(string.IsNullOrEmpty(this._SoftwareUniqueName))
                        {
                            this._SoftwareUniqueName = item.SoftwareUniqueName;
                        }
                    }
                }
            }

        }

        #endregion

        #region Static methods

        /// <summary>
        /// Sends the review as a POST with the token, name, rating and text. The reply is not read.
        /// </summary>
        public static void PostReview(string SoftwareUniqueName, int Rating, string Post)
        {
            WebService.Request.Parameters.Add("auth-token", Session.Current.AuthorizationToken);
            WebService.Request.Parameters.Add("unique_name", SoftwareUniqueName);
            WebService.Request.Parameters.Add("rating", Rating.ToString());
            WebService.Request.Parameters.Add("post", Post);
            WebService.Request.Method = RequestMethod.POST;
            WebService.Request.Send(Constants.RequestURLs.PostReview);
        }

        #endregion

    }

}

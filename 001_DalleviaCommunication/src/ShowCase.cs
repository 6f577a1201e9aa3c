/*
 * Groups three application lists (featured, ordered by favs, and recently updated), each a
 * ShowCaseItem that fetches its own pages through ApplicationsList. ShowCase's own Sync only
 * checks the auth token before base.Sync. Desync passes down to each list that exists.
 * ShowCaseItem.Get picks the query parameters by list type and sends every type to the same
 * ShowCase endpoint.
 */
using System;

using Dallevia.IO;
using Dallevia.Communication.Data;

namespace Dallevia.Communication
{
    public class ShowCase : RemoteObject
    {

        private ShowCaseItem _Featured;
        public ShowCaseItem Featured
        {
            get
            {
                // Created on first read. The other two lists are created with the object and
                // rebuilt in their getters only if null.
                if(_Featured == null)
                {
                    _Featured = new ShowCaseItem(ShowCaseItemType.Featured);
                }
                return _Featured;
            }
        }
        private ShowCaseItem _MostPopular = new ShowCaseItem(ShowCaseItemType.MostPopular);
        public ShowCaseItem MostPopular
        {
            get
            {
                if(_MostPopular == null)
                {
                    _MostPopular = new ShowCaseItem(ShowCaseItemType.MostPopular);
                }
                return _MostPopular;
            }
        }
        private ShowCaseItem _WhatsNew = new ShowCaseItem(ShowCaseItemType.WhatsNew);
        public ShowCaseItem WhatsNew
        {
            get
            {
                if(_WhatsNew == null)
                {
                    _WhatsNew = new ShowCaseItem(ShowCaseItemType.WhatsNew);
                }
                return _WhatsNew;
            }
        }

        /// <summary>
        /// No data is fetched here; only the token is checked before base.Sync.
        /// </summary>
        public override void Sync()
        {
            if(string.IsNullOrEmpty(Session.Current.AuthorizationToken))
            {
                throw new ArgumentNullException("auth-token");
            }
            base.Sync();
        }

        public override void Desync()
        {
            if(_Featured != null)
            {
                _Featured.Desync();
            }
            if(_MostPopular != null)
            {
                _MostPopular.Desync();
            }
            if(_WhatsNew != null)
            {
                _WhatsNew.Desync();
            }
            base.Desync();
        }

        public override bool IsConsistent
        {
            get
            {
                // Not supported for the showcase; reading it throws.
                throw new NotSupportedException();
            }
        }
    }

    public class ShowCaseItem : ApplicationsList
    {

        private ShowCaseItemType _Type;

        public ShowCaseItem(ShowCaseItemType Type)
        {
            this._Type = Type;
        }

        protected override void Get(int Page)
        {
            if(string.IsNullOrEmpty(Session.Current.AuthorizationToken))
            {
                throw new ArgumentNullException("auth-token");
            }

            WebService.Request.Parameters.Add("auth-token", Session.Current.AuthorizationToken);
            WebService.Request.Parameters.Add("page", Page.ToString());

            // Featured filters to featured apps with the newest update first. MostPopular sorts by
            // favs descending. WhatsNew sorts by update date descending.
            switch(_Type)
            {

                case ShowCaseItemType.Featured:
                    WebService.Request.Parameters.Add("filter[featured]", "1");
                    WebService.Request.Parameters.Add("order_by[update_date]", "desc");
                    WebService.Request.Send(Constants.RequestURLs.ShowCase);
                    break;

                case ShowCaseItemType.MostPopular:
                    WebService.Request.Parameters.Add("order_by[favs]", "desc");
                    WebService.Request.Send(Constants.RequestURLs.ShowCase);
                    break;

                case ShowCaseItemType.WhatsNew:
                    WebService.Request.Parameters.Add("order_by[update_date]", "desc");
                    WebService.Request.Send(Constants.RequestURLs.ShowCase);
                    break;
            }

            ParseData(WebService.Request.Result as ApplicationsListData);
        }

    }

}

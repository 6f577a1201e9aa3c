/*
 * Searches applications by text, page by page, reusing ApplicationsList's paging and parsing. An
 * empty search string lists the user's own applications instead.
 */
using System;

using Dallevia.IO;
using Dallevia.Communication.Data;

namespace Dallevia.Communication
{
    public class Search : ApplicationsList
    {

        private string _SearchString;

        public void Browse(string SearchString, int Page)
        {
            // A new search string drops all cached state, so results of the previous query are not
            // mixed in. The page is then set, and a sync runs only if needed.
            if(SearchString != this._SearchString)
            {
                this.Desync();
            }
            this._SearchString = SearchString;
            this._RequestedPage = Page;
            if(!InSync)
            {
                this.Sync();
            }
        }

        protected override void Get(int Page)
        {
            if(string.IsNullOrEmpty(Session.Current.AuthorizationToken))
            {
                throw new ArgumentNullException("auth-token");
            }

            WebService.Request.Parameters.Add("auth-token", Session.Current.AuthorizationToken);
            WebService.Request.Parameters.Add("page", Page.ToString());

            // With no search text, the request goes to the MyApplications endpoint without a
            // search parameter.
            if(string.IsNullOrEmpty(this._SearchString))
            {
                WebService.Request.Send(Constants.RequestURLs.MyApplications);
            }
            else
            {
                WebService.Request.Parameters.Add("search", this._SearchString);
                WebService.Request.Send(Constants.RequestURLs.Search);
            }

            ParseData(WebService.Request.Result as ApplicationsListData);
        }

    }

}

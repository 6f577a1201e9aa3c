/*
 * Pages through the applications tagged with one category and fetches each page through the shared
 * WebService.Request instance.
 */
using System;
using Dallevia.Communication.Data;
using System.Windows.Forms;

namespace Dallevia.Communication
{
    public class BrowseApplications : ApplicationsList
    {
        private string _CategoryName = string.Empty;

        /// <summary>
        /// A category different from the stored one calls Desync before the InSync check, so the
        /// previous category's state is not reused.
        /// </summary>
        public void Browse(string CategoryName, int Page)
        {
            if (CategoryName != _CategoryName)
            {
                Desync();
            }
            _CategoryName = CategoryName;
            _RequestedPage = Page;
            if (!InSync)
            {
                Sync();
            }
        }

        /// <summary>
        /// Throws before any request is built when the session has no authorization token.
        /// </summary>
        protected override void Get(int Page)
        {
            if (string.IsNullOrEmpty(Session.Current.AuthorizationToken))
            {
                throw new ArgumentNullException("auth-token");
            }
            WebService.Request.Parameters.Add("auth-token", Session.Current.AuthorizationToken);
            WebService.Request.Parameters.Add("page", Page.ToString());
            WebService.Request.Parameters.Add("filter[tags]", _CategoryName);
            WebService.Request.Send(Constants.RequestURLs.BrowseApplications);
            ParseData(WebService.Request.Result as ApplicationsListData);
        }
    }
}

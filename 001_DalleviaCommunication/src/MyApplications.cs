/*
 * Fetches one page of the current session's applications. Get sends the session's authorization
 * token and the page number to the MyApplications URL and passes the reply to ParseData.
 */
namespace Dallevia.Communication
{
    using System;
    using System.Runtime.CompilerServices;

    public class MyApplications : ApplicationsList
    {
        protected override void Get(int Page)
        {
            // Without a token no request is sent. Sync retries only WebException, so this
            // exception leaves Sync at once.
            if (string.IsNullOrEmpty(Session.Current.AuthorizationToken))
            {
                ArgumentNullException ex = new ArgumentNullException("auth-token");
                throw ex;
            }
            WebService.Request.Parameters.Add("auth-token", Session.Current.AuthorizationToken);
            WebService.Request.Parameters.Add("page", Page.ToString());
            WebService.Request.Send(Constants.RequestURLs.MyApplications);
            this.ParseData(WebService.Request.Result as Data.ApplicationsListData);
        }
    }
}

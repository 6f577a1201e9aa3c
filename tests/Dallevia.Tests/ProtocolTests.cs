/*
 * Exercises market requests directly through Session and User, without any screens. It covers
 * re-login on an expired token, how refusals and network errors reach the caller, https addresses,
 * lost password, account edits, empty search, paging bounds and per-application reviews. xUnit
 * builds a new instance for each test, so the constructor and Dispose start the server and call
 * Desync before and after every test.
 */
using System;
using System.Linq;
using System.Reflection;

using Dallevia.Communication;
using Xunit;

namespace Dallevia.Tests
{
    /// <summary>
    /// The market calls that the screens rest on, and those with no screen, against the server.
    /// </summary>
    public class ProtocolTests : IDisposable
    {
        public ProtocolTests()
        {
            Market.Start();
            Session.Current.Desync();
        }

        public void Dispose()
        {
            Session.Current.Desync();
        }

        /// <summary>
        /// The AuthorizationToken setter is not public, so it is reached by reflection.
        /// </summary>
        private static void SetToken(string Token)
        {
            typeof(Session).GetProperty("AuthorizationToken").GetSetMethod(true).Invoke(Session.Current, new object[] { Token });
        }

        [Fact]
        public void A_request_with_an_expired_token_logs_in_again_and_is_sent_again()
        {
            Session.Current.User.Relogin("demo@example.com", "demo1234");
            // The token is replaced with an invalid value after a real login. Sync must still
            // return the details, and the session must end up with a new, valid token, which shows
            // the request logged in again and was resent.
            SetToken("expired");

            ApplicationDetails details = new ApplicationDetails("pocket_chess");
            details.Sync();

            Assert.Equal("Pocket Chess", details.Title);
            Assert.NotEqual("expired", Session.Current.AuthorizationToken);
            Assert.True(Session.Current.IsValid);
        }

        [Fact]
        public void A_refused_request_reaches_the_caller()
        {
            // A server refusal arrives as InvalidRequestException carrying its ErrorCode, and the
            // session stays invalid. An unreachable proxy instead surfaces as a WebException. The
            // proxy is restored in finally.
            InvalidRequestException refused = Assert.Throws<InvalidRequestException>(() => User.Login("demo@example.com", "wrong"));
            Assert.Equal(ErrorCode.InvalidEmailOrPassword, refused.ErrorCode);
            Assert.False(Session.Current.IsValid);

            System.Net.IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:1");
            try
            {
                Assert.Throws<System.Net.WebException>(() => User.Login("demo@example.com", "demo1234"));
            }
            finally
            {
                System.Net.WebRequest.DefaultWebProxy = proxy;
            }
        }

        [Fact]
        public void The_market_is_asked_over_https()
        {
            foreach (FieldInfo url in typeof(Dallevia.Communication.Constants.RequestURLs).GetFields())
                Assert.StartsWith("https://", (string)url.GetValue(null));
        }

        [Fact]
        public void Lost_password_is_asked_for_a_known_email_only()
        {
            User.RetrieveLostPassword("demo@example.com");

            Assert.Equal(ErrorCode.EmailDoesNotExist,
                Assert.Throws<InvalidRequestException>(() => User.RetrieveLostPassword("nobody@example.com")).ErrorCode);
        }

        [Fact]
        public void Change_edits_the_user_who_then_logs_in_with_the_new_credentials()
        {
            // Eight hex digits from a new Guid give each run a fresh address, so registering it
            // cannot clash with an earlier run.
            string email = "edit" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            User.Register(email, "first1", "First Name");

            // Change sets a new email, password and nickname. Logging in again with them must show
            // the new nickname, and the old credentials must be refused.
            Session.Current.User.Change("new." + email, "second2", "Second Name");
            Session.Current.User.Relogin("new." + email, "second2");

            Assert.Equal("Second Name", Session.Current.User.Nickname);
            Assert.Throws<InvalidRequestException>(() => User.Login(email, "first1"));
        }

        [Fact]
        public void An_empty_search_lists_the_users_applications()
        {
            Session.Current.User.Relogin("demo@example.com", "demo1234");

            // An empty search for page 1 must list the same applications, in the same order, as
            // MyApps.
            Session.Current.Search.Browse("", 1);

            Assert.Equal(Session.Current.MyApps.Items.Select(a => a.UniqueName), Session.Current.Search.Items.Select(a => a.UniqueName));
        }

        [Fact]
        public void Paging_knows_its_first_and_last_pages()
        {
            Session.Current.User.Relogin("demo@example.com", "demo1234");
            ShowCaseItem list = Session.Current.ShowCase.WhatsNew;

            // Page 1 is first but not last, and page Pages is last but not first. A page past the
            // end counts as both first and last and holds no items. For example, with 2 pages,
            // Browse(3) returns an empty list.
            list.Browse(1);
            Assert.True(list.IsFirstPage);
            Assert.False(list.IsLastPage);

            list.Browse(list.Pages);
            Assert.False(list.IsFirstPage);
            Assert.True(list.IsLastPage);

            list.Browse(list.Pages + 1);
            Assert.True(list.IsFirstPage && list.IsLastPage);
            Assert.Empty(list.Items);
        }

        [Fact]
        public void Reviews_are_in_sync_for_one_application_at_a_time()
        {
            Session.Current.User.Relogin("demo@example.com", "demo1234");
            ApplicationReviews reviews = Session.Current.AppReviews;

            // Browsing a second application replaces the items entirely, and the total changes
            // with it. abc_notes has three reviews.
            reviews.Browse("pocket_chess", 1);
            Assert.True(reviews.InSync);
            Assert.True(reviews.Items.All(r => r.SoftwareUniqueName == "pocket_chess"));

            reviews.Browse("abc_notes", 1);
            Assert.True(reviews.InSync);
            Assert.True(reviews.Items.All(r => r.SoftwareUniqueName == "abc_notes"));
            Assert.Equal(3, reviews.TotalItems);
        }
    }
}

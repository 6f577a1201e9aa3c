/*
 * Drives browsing end to end: the showcase tabs and paging, Back navigation, categories and tags,
 * search, My apps, application details with their paged reviews, and writing a review. Each test
 * starts the program, logs in and waits for the showcase. It then clicks buttons or presses list
 * rows and pumps messages so that background loads finish. Only then does it read list titles and
 * compare them with the session's lists: ShowCase, Applications, MyApps and AppReviews. The test
 * that posts a review runs on its own server via Market.Other, because the review changes that
 * application's rating and vote count.
 */
using System.Linq;

using Dallevia.Communication;
using Dallevia.MobileControls;
using Xunit;

using Button = Dallevia.MobileControls.Button;
using TextBox = Dallevia.MobileControls.TextBox;

namespace Dallevia.Tests
{
    public class BrowseTests : ProgramTest
    {
        /// <summary>
        /// Common starting point for every test here: start the program, log in and wait for the
        /// showcase frame.
        /// </summary>
        private void OpenShowCase()
        {
            Start();
            LogIn();
            WaitFor<frm_ShowCase>();
        }

        /// <summary>
        /// Clicks a footer button by its control name. The tests use it to reach Categories, Search
        /// and My apps.
        /// </summary>
        private void Footer(string Button)
        {
            Ui.Click(Find<FooterButton>(Button));
        }

        [Fact]
        public void Showcase_tabs_list_their_own_order_and_page_through()
        {
            Ui.Run(() =>
            {
                OpenShowCase();
                ApplicationList list = Find<ApplicationList>("lbApplications");
                var whatsNew = Lists.Titles(list);
                // The first What's new page shows ten titles. Its first row is an ad and its last
                // row is a next-page link, so paging forward means pressing the last row.
                Assert.Equal(10, whatsNew.Count);
                Assert.Equal(ItemType.Ad, ((SmoothListItem)Lists.Items(list)[0]).Type);
                Assert.Equal(ItemType.NextPageLink, ((SmoothListItem)Lists.Items(list).Last()).Type);
                // Icons load in the background, so the test polls until every Application row
                // reports _HasImage. Ad rows and link rows are skipped.
                Assert.True(Ui.Until(() => Lists.Items(list).OfType<ApplicationListItem>().Where(i => i.Type == ItemType.Application)
                    .All(i => (bool)Ui.Field(typeof(ApplicationListItem), i, "_HasImage"))), "every row shows its icon");

                Ui.Click(Find<Button>("btnPopular"));
                // Each tab switch is followed by a 200 ms pump so the new list has loaded before
                // its titles are read. The three tabs must list different orders, compared
                // pairwise.
                Ui.Pump(200);
                var popular = Lists.Titles(list);
                Ui.Click(Find<Button>("btnFeatured"));
                Ui.Pump(200);
                var featured = Lists.Titles(list);
                Assert.NotEqual(whatsNew, popular);
                Assert.NotEqual(popular, featured);
                // Every item the session holds for the Featured tab must carry the Featured flag.
                Assert.True(Session.Current.ShowCase.Featured.Items.All(a => a.Featured));

                Ui.Click(Find<Button>("btnNew"));
                Ui.Pump(200);
                // The last row is the next-page link, so pressing it moves What's new to page 2.
                // On page 2 the first row becomes a previous-page link, and no title repeats from
                // page 1.
                Lists.Press(list, Lists.Items(list).Count - 1);
                Ui.Pump(200);
                Assert.Equal(2, Session.Current.ShowCase.WhatsNew.Page);
                Assert.Equal(ItemType.PreviousPageLink, ((SmoothListItem)Lists.Items(list)[0]).Type);
                Assert.Empty(whatsNew.Intersect(Lists.Titles(list)));

                // Row 0 is now the previous-page link. Pressing it returns to page 1 with exactly
                // the same titles.
                Lists.Press(list, 0);
                Ui.Pump(200);
                Assert.Equal(whatsNew, Lists.Titles(list));

                // Picks the first Application row, skipping the leading ad. Pressing it must open
                // the details of that row's UniqueName.
                int row = Lists.IndexOf(list, i => i.Type == ItemType.Application);
                ApplicationListItem item = (ApplicationListItem)Lists.Items(list)[row];
                Lists.Press(list, row);
                WaitFor<frm_AppDetails>();
                Assert.Equal(item.UniqueName, ((frm_AppDetails)Current).UniqueName);
            });
        }

        [Fact]
        public void Back_restores_the_showcase_tab_and_page_it_left()
        {
            Ui.Run(() =>
            {
                OpenShowCase();
                Ui.Click(Find<Button>("btnPopular"));
                Ui.Pump(200);
                ApplicationList list = Find<ApplicationList>("lbApplications");
                // Leaves the showcase on page 2 of the Popular tab. After Back, both the active
                // tab and that page's titles must be restored.
                Lists.Press(list, Lists.Items(list).Count - 1);
                Ui.Pump(200);
                var page2 = Lists.Titles(list);
                Lists.Press(list, Lists.IndexOf(list, i => i.Type == ItemType.Application));
                WaitFor<frm_AppDetails>();

                Ui.Click(Find<Button>("btnBack"));
                WaitFor<frm_ShowCase>();

                Assert.Equal(ShowCaseTopPanel.Tabs.MostPopular, Find<ShowCaseTopPanel>("pnlShowCaseTopPanel").ActiveTab);
                Assert.Equal(page2, Lists.Titles(Find<ApplicationList>("lbApplications")));
            });
        }

        [Fact]
        public void Categories_open_their_tags_and_a_tags_applications()
        {
            Ui.Run(() =>
            {
                OpenShowCase();
                Footer("btnCategories");
                WaitFor<frm_Categories>();
                CategoriesList list = Find<CategoriesList>("lbCategories");
                // The top level lists five categories in a fixed order. Pressing row 0 (Games)
                // replaces the rows with its four tags plus a trailing "All Applications" row, and
                // the top panel shows the category name.
                Assert.Equal(new[] { "Games", "Office", "Tools", "Internet", "Learning" }, Lists.Items(list).Cast<CategoryListItem>().Select(i => i.Title));

                Lists.Press(list, 0);
                Ui.Pump(200);
                Assert.Equal(new[] { "arcade", "puzzle", "cards", "board", "All Applications" }, Lists.Items(list).Cast<CategoryListItem>().Select(i => i.Title));
                Assert.Equal("Games", Find<TopPanel>("pnlTopPanel").Text);

                // Row 3 is the "board" tag. It opens an applications list titled with the tag.
                Lists.Press(list, 3);
                WaitFor<frm_Applications>();
                Assert.Equal("board", Find<TopPanel>("pnlTopPanel").Text);
                Assert.Contains("Pocket Chess", Lists.Titles(Find<ApplicationList>("lbApplications")));

                Ui.Click(Find<Button>("btnBack"));
                WaitFor<frm_Categories>();
                Assert.Equal("Games", Find<TopPanel>("pnlTopPanel").Text);
                // Row 4 is "All Applications". It must list TotalItems rows, and every application
                // must have at least one Games tag among its comma-separated Tags.
                Lists.Press(Find<CategoriesList>("lbCategories"), 4);
                WaitFor<frm_Applications>();
                Assert.Equal(Session.Current.Applications.TotalItems, Lists.Titles(Find<ApplicationList>("lbApplications")).Count);
                Assert.True(Session.Current.Applications.Items.All(a => a.Tags.Split(',').Intersect(new[] { "arcade", "puzzle", "cards", "board" }).Any()));

                // Back steps through each level: applications, then the Games tags, then the top
                // level, then the showcase. The top level is still frm_Categories, so the test
                // only pumps and checks the title before the last Back.
                Ui.Click(Find<Button>("btnBack"));
                WaitFor<frm_Categories>();
                Ui.Click(Find<Button>("btnBack"));
                Ui.Pump(300);
                Assert.Equal("Categories", Find<TopPanel>("pnlTopPanel").Text);
                Ui.Click(Find<Button>("btnBack"));
                WaitFor<frm_ShowCase>();
            });
        }

        /// <summary>
        /// "abc" searches and opens results titled with the quoted string. " ab " is rejected: it
        /// is four characters long but has only two alphanumeric ones, and the rule counts
        /// alphanumeric characters.
        /// </summary>
        [Theory]
        [InlineData("abc", true)]
        [InlineData(" ab ", false)]
        public void Search_lists_matches_of_three_or_more_characters(string Text, bool Searches)
        {
            Ui.Run(() =>
            {
                OpenShowCase();
                Footer("btnSearch");
                WaitFor<frm_Search>();
                Find<TextBox>("tbSearchString").Text = Text;
                Ui.Click(Find<Button>("btnSearch"));

                if (Searches)
                {
                    WaitFor<frm_Applications>();
                    Assert.Equal("\"abc\"", Find<TopPanel>("pnlTopPanel").Text);
                    Assert.Contains("ABC Notes", Lists.Titles(Find<ApplicationList>("lbApplications")));
                }
                else
                {
                    // On a rejected search the only message is the length rule, and the search
                    // screen stays current.
                    Assert.Equal(new[] { "Search string can not be less than 3 alphanumeric characters!" }, Ui.Messages);
                    Assert.IsType<frm_Search>(Current);
                }
            });
        }

        [Fact]
        public void My_apps_lists_the_installed_applications_with_their_updates()
        {
            Ui.Run(() =>
            {
                OpenShowCase();
                Footer("btnMyApps");
                WaitFor<frm_Applications>();
                // Only Application rows are kept, so ads and page links are skipped. Their order
                // must match the session's MyApps items.
                var items = Lists.Items(Find<ApplicationList>("lbApplications")).OfType<ApplicationListItem>().Where(i => i.Type == ItemType.Application).ToList();

                Assert.Equal(Session.Current.MyApps.Items.Select(a => a.UniqueName), items.Select(i => i.UniqueName));
                // Exactly two installed applications are flagged as having updates, and the
                // session's NewUpdates count agrees.
                Assert.Equal(new[] { "abc_notes", "pocket_chess" }, Session.Current.MyApps.Items.Where(a => a.NewUpdate).Select(a => a.UniqueName).OrderBy(n => n));
                Assert.Equal(2, Session.Current.NewUpdates);
                // My apps has exactly one close button. A left mouse down on it must dispose the
                // test's form.
                CloseButton close = Ui.All<CloseButton>(Current).Single();
                Assert.True(close.Visible);

                Ui.Call(close, "OnMouseDown", new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 1, 1, 0));
                Ui.Pump(100);
                Assert.True(Form.IsDisposed);
            });
        }

        [Fact]
        public void Details_show_the_application_and_its_reviews_page_through()
        {
            Ui.Run(() =>
            {
                OpenShowCase();
                frm_AppDetails.LoadFrame("pocket_chess", "Pocket Chess");
                WaitFor<frm_AppDetails>();

                Assert.Equal("Pocket Chess 2.1", Find<TopPanel>("pnlTopPanel").Text);
                // The download count label is expected to begin with a space and to break the line
                // before "downloads".
                Assert.Equal(" 10000+\ndownloads", Current.Controls.OfType<Label>().First(l => l.Text.EndsWith("downloads")).Text);
                Assert.Equal(5, Current.Controls.OfType<StarsPanel>().Single().Stars);
                string description = Find<DescriptionLabel>("lblDescription").Text;
                Assert.StartsWith("Play chess on the go", description);
                // The description gets Requirements and Developer lines after its body. No "<" may
                // remain, so markup has been stripped.
                Assert.Contains("\n\nRequirements:  Windows Mobile", description);
                Assert.Contains("\nDeveloper:  Knight Moves", description);
                Assert.DoesNotContain("<", description);
                Assert.Equal(32, Current.Controls.OfType<AppPictureBox>().Single().Image.Width);

                Ui.Click(Find<Button>("btnReviews"));
                WaitFor<frm_AppReviews>();
                ReviewsList list = Find<ReviewsList>("lbReviewsList");
                var rows = Lists.Items(list).Cast<ReviewsListItem>().ToList();
                // The first reviews page holds a text ad first, then ten reviews, then a next-page
                // row. The loop checks that each row starts where the previous row ends, with no
                // gap or overlap.
                Assert.Equal(ItemType.TextAd, rows[0].Type);
                Assert.Equal(10, rows.Count(r => r.Type == ItemType.Review));
                Assert.Equal(ItemType.NextPage, rows.Last().Type);
                for (int i = 1; i < rows.Count; i++)
                    Assert.Equal(rows[i - 1].Top + rows[i - 1].Height, rows[i].Top);

                // Pressing the next-page row loads page 2. That page begins with a previous-page
                // row and holds the remaining two reviews.
                Lists.Press(list, rows.Count - 1);
                Ui.Pump(200);
                rows = Lists.Items(list).Cast<ReviewsListItem>().ToList();
                Assert.Equal(ItemType.PrevPage, rows[0].Type);
                Assert.Equal(2, rows.Count(r => r.Type == ItemType.Review));
                Assert.Equal(2, Session.Current.AppReviews.Page);

                // Opening the write-review screen and going back with MainForm.ShowPrevious must
                // keep page 2. This shows as the previous-page row still being first.
                Ui.Click(Find<Button>("btnWriteReview"));
                WaitFor<frm_WriteReview>();
                MainForm.ShowPrevious();
                WaitFor<frm_AppReviews>();
                Assert.Equal(ItemType.PrevPage, Lists.Items(Find<ReviewsList>("lbReviewsList")).Cast<ReviewsListItem>().First().Type);
            });
        }

        [Fact]
        public void A_review_that_cannot_be_sent_says_so_and_stays()
        {
            Ui.Run(() =>
            {
                OpenShowCase();
                frm_WriteReview.LoadFrame("weather_now", "Weather Now", 4);
                WaitFor<frm_WriteReview>();
                Find<TextBox>("tbReview").Text = "Right about the rain.";
                // Requests are routed through a proxy at an unreachable port so that the submit
                // fails. The original proxy is restored in finally so later tests can reach the
                // server again.
                System.Net.IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
                System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:1");
                try
                {
                    Ui.Click(Find<Button>("btnSubmit"));
                }
                finally
                {
                    System.Net.WebRequest.DefaultWebProxy = proxy;
                }

                Assert.Equal(new[] { "Unable to send data.\nPlease try again." }, Ui.Messages);
                Assert.IsType<frm_WriteReview>(Current);
            });
        }

        [Fact]
        public void A_review_with_stars_and_text_is_posted_and_counts_in_the_rating()
        {
            using (Market.Other(Market.Port + 3))
                Ui.Run(() =>
                {
                    OpenShowCase();
                    frm_AppDetails.LoadFrame("weather_now", "Weather Now");
                    WaitFor<frm_AppDetails>();
                    // Reads the details straight from the server before posting, so the vote count
                    // and rating can be compared afterwards.
                    ApplicationDetails before = new ApplicationDetails("weather_now");
                    before.Sync();
                    Ui.Click(Find<Button>("btnWriteReview"));
                    WaitFor<frm_WriteReview>();

                    StarsPanel stars = Ui.All<StarsPanel>(Current).Single();
                    // Taps at half the panel's width. The expected rating below adds 3 to the
                    // total, so this tap is expected to give three stars.
                    Ui.Call(stars, "OnMouseDown", new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, stars.Width * 5 / 10, 2, 0));
                    // The surrounding spaces are expected to be trimmed before posting, as the
                    // stored post shows.
                    Find<TextBox>("tbReview").Text = "  Right about the rain.  ";
                    Ui.Click(Find<Button>("btnSubmit"));
                    WaitFor<frm_AppDetails>();

                    Assert.Equal(new[] { "Your Review and Rating successfuly submited!" }, Ui.Messages);
                    ApplicationDetails after = new ApplicationDetails("weather_now");
                    after.Sync();
                    // The new review is expected to come back first in the application's reviews.
                    Assert.Equal("Right about the rain.", after.Reviews.Items[0].Post);
                    Assert.Equal("Demo User", after.Reviews.Items[0].Name);
                    Assert.Equal(before.TotalVotes + 1, after.TotalVotes);
                    // The rating must become the new mean, compared to one decimal place. For
                    // example, 4.0 over 9 votes gives (36 + 3) / 10 = 3.9.
                    Assert.Equal((before.Rating * before.TotalVotes + 3) / (before.TotalVotes + 1), after.Rating, 1);
                });
        }
    }
}

/*
 * Checks that each ad provider returns a usable image ad and text ad, and that the screens put
 * those ads into their list rows and banner slots. Some tests run on a separate market server
 * started by Market.Other with extra options, and Ui.Run drives the program's screens. Ads load
 * after the rows appear, so the checks poll with Ui.Until and read private fields of list items to
 * see what a row ended up drawing.
 */
using System.Linq;

using Dallevia.Communication;
using Dallevia.Communication.Ads;
using Dallevia.IO;
using Dallevia.MobileControls;
using Xunit;

using Button = Dallevia.MobileControls.Button;

namespace Dallevia.Tests
{
    /// <summary>
    /// The ad providers against the ad network stand-ins, and the ads the screens show.
    /// </summary>
    public class AdsTests : ProgramTest
    {
        /// <summary>
        /// Shared checks for one provider. The image ad must link to a plain http address and be at
        /// least 216 by 36 pixels. The text ad must begin with the network name and a colon, so a
        /// network name N expects text starting with "N:".
        /// </summary>
        private static void AssertAds(ImageAdResult Image, TextAdResult Text, string Network)
        {
            Assert.False(Image.IsEmpty);
            Assert.StartsWith("http://", Image.ActionUrl);
            Assert.True(Image.Image.Width >= 216 && Image.Image.Height >= 36);
            Assert.False(Text.IsEmpty);
            Assert.StartsWith(Network + ":", Text.Text);
            Assert.StartsWith("http://", Text.ActionUrl);
        }

        [Fact]
        public void Each_provider_parses_an_image_ad_and_a_text_ad()
        {
            AssertAds(Session.Current.AdsProvider.GetImageAd(), Session.Current.AdsProvider.GetTextAd(), "Quattro");
            AssertAds(Session.Current.AltAdsProvider.GetImageAd(), Session.Current.AltAdsProvider.GetTextAd(), "Dallevia");
            // This provider is built directly from the device's OEM info, IP and UID rather than
            // taken from the session. It is asked for a large banner and for a text ad in the
            // "games" category.
            SmaatoAdsProvider smaato = new SmaatoAdsProvider(Device.OemInfo, Device.IP, Device.UID);
            AssertAds(smaato.GetImageAd(StandardAdSize.Large216x36), smaato.GetTextAd("games"), "Smaato");
        }

        [Fact]
        public void Without_a_quattro_ad_the_screens_show_dallevias_own()
        {
            // With this option the session's main provider is expected to hand back the program's
            // own ads. The test checks both the provider calls and what the screens show.
            using (Market.Other(Market.Port + 8, "--no-quattro-ads"))
                Ui.Run(() =>
                {
                    Assert.StartsWith("Dallevia:", Session.Current.AdsProvider.GetTextAd().Text);
                    Assert.False(Session.Current.AdsProvider.GetImageAd().IsEmpty);

                    Start();
                    LogIn();
                    WaitFor<frm_ShowCase>();
                    // Ad rows are filled in after the list appears, so the test polls until every
                    // Ad row has a title.
                    Assert.True(Ui.Until(() => Lists.Items(Find<ApplicationList>("lbApplications")).Cast<ApplicationListItem>()
                        .Where(i => i.Type == ItemType.Ad).All(a => a.Title != null)), "the list got Dallevia's banners");
                    frm_AppReviews.LoadFrame("abc_notes", "ABC Notes", 4);
                    WaitFor<frm_AppReviews>();
                    ReviewsListItem ad = Lists.Items(Find<ReviewsList>("lbReviewsList")).Cast<ReviewsListItem>().First();

                    Assert.Equal(ItemType.TextAd, ad.Type);
                    // The text ad keeps its words in the private _Post field, so the test reads
                    // that field instead of a public property.
                    Assert.StartsWith("Dallevia:", (string)Ui.Field(typeof(ReviewsListItem), ad, "_Post"));
                });
        }

        [Fact]
        public void Lists_and_details_show_banners_in_their_ad_places()
        {
            Ui.Run(() =>
            {
                Start();
                LogIn();
                WaitFor<frm_ShowCase>();
                // The first showcase page is expected to hold exactly two ad rows.
                var ads = Lists.Items(Find<ApplicationList>("lbApplications")).Cast<ApplicationListItem>().Where(i => i.Type == ItemType.Ad).ToList();
                Assert.Equal(2, ads.Count);
                Assert.True(Ui.Until(() => ads.All(a => a.Title != null && a.Title.StartsWith("http://")
                    && (bool)Ui.Field(typeof(ApplicationListItem), a, "_HasImage"))), "the ad rows show their banners");

                frm_AppDetails.LoadFrame("pocket_chess", "Pocket Chess");
                WaitFor<frm_AppDetails>();
                ImageAd banner = Find<ImageAd>("adImage");
                Assert.True(Ui.Until(() => banner.Image != null), "details show a banner");
            });
        }
    }
}

/*
 * Fetches one ad from the ad server and turns it into either a text ad or a downloaded bitmap.
 * GetImageAd and GetTextAd set adSize first and then call the inherited GetAd. The overrides below
 * share the inherited fields Response, ActionUrl, ActualWidth and ActualHeight. OnPrepareRequest
 * puts adSize into the request and clears the previous ad's fields. OnParseResponse pulls the ad
 * out of the raw reply, and OnPostProcessResult downloads and checks the image when an image ad
 * was asked for. adSize must therefore be set before GetAd runs.
 */
using System;
using Dallevia.Web;
using Dallevia.IO;
using System.IO;

namespace Dallevia.Communication.Ads
{
    public class DalleviaAdsProvider : BaseAdsProvider
    {
        private const string QUERY_STRING = "http://www.store.example/servead.php?res={0}";

        /// <summary>
        /// Requested ad size: 0 selects a text ad, 1 or 2 an image ad. It is set by the public
        /// getters and read by OnPrepareRequest and OnPostProcessResult.
        /// </summary>
        private int adSize;

        public DalleviaAdsProvider()
            : base(
                   "",
                   "",
                   "",
                   "",
                   "",
                   "http://www.store.example/servead.php?res={0}"
                  )
        {
        }

        /// <summary>
        /// The passed parameters are ignored and adSize is sent as the only format argument, so the
        /// request reflects the size chosen by the last getter.
        /// </summary>
        protected override void OnPrepareRequest(params object[] parameters)
        {
            object[] ff = new object[1];
            ff[0] = adSize;

            // The ad fields are reset first, so a failed parse cannot leave the previous ad's link
            // or size behind.
            ActionUrl = string.Empty;
            TrackingPixels = null;
            ActualWidth = 0;
            ActualHeight = 0;

            base.OnPrepareRequest(ff);
        }

        protected override void OnParseResponse()
        {
            // A reply with neither type marker, or with the marker at position 0, sets Response to
            // null, which OnPostProcessResult treats as no ad.
            if (ResponseRaw.IndexOf("type=\"banner\">") > 0)
            {
                // The extracted text still begins inside the opening tag (its '>' or attributes),
                // so everything before the first "http:" is cut off. A value without "http:" makes
                // Substring throw.
                string image_uri = Dallevia.IO.String.Substring(ResponseRaw, "<imageUrl", "</imageUrl>").Trim();
                Response = image_uri.Substring(image_uri.IndexOf("http:"));

                ActionUrl = Dallevia.IO.String.Substring(ResponseRaw, "<actionUrl", "</actionUrl>").Trim();
                ActionUrl = ActionUrl.Substring(ActionUrl.IndexOf("http:"));

                // int.Parse throws on a missing or non-numeric width or height, which ends the
                // parse.
                ActualWidth = int.Parse(Dallevia.IO.String.Substring(ResponseRaw, "<width>", "</width>").Trim());
                ActualHeight = int.Parse(Dallevia.IO.String.Substring(ResponseRaw, "<height>", "</height>").Trim());
            }
            else if (ResponseRaw.IndexOf("type=\"text\">") > 0)
            {
                string text = Dallevia.IO.String.Substring(ResponseRaw, "<adText>", "</adText>").Trim();

                // The ad text is the CDATA body inside adText, e.g. "<![CDATA[ Buy now ]]>" gives
                // "Buy now".
                Response = Dallevia.IO.String.Substring(text, "<![CDATA[", "]]>").Trim();

                ActionUrl = Dallevia.IO.String.Substring(ResponseRaw, "<actionUrl", "</actionUrl>").Trim();
                ActionUrl = ActionUrl.Substring(ActionUrl.IndexOf("http:"));
            }
            else
            {
                Response = null;
            }


        }

        /// <summary>
        /// Every exception here, including the "No ad available" ones thrown below, is swallowed.
        /// The outcome is visible only through Response: a Bitmap for a good image ad, the text for
        /// a text ad, otherwise null.
        /// </summary>
        protected override void OnPostProcessResult()
        {
            try
            {
                if (adSize > 0) // Image Add
                {
                    string ImageUrl = Response as string;
                    if (string.IsNullOrEmpty(ImageUrl))
                    {
                        throw new ArgumentNullException("Response", "No ad available");
                    }

                    // Entities in the URL are decoded before the download, e.g. "&amp;" becomes
                    // "&".
                    ImageUrl = Dallevia.Web.HttpUtility.HtmlDecode(ImageUrl);
                    // Response is cleared before the download, so a failed download or a
                    // non-byte-array result leaves no image.
                    Response = null;

                    this.WebService.Send(ImageUrl, true);
                    if (this.WebService.Result is byte[])
                    {
                        // The bitmap reads its stream for as long as it lives, so the stream stays open.
                        MemoryStream ms = new MemoryStream(this.WebService.Result as byte[]);
                        System.Drawing.Bitmap image = new System.Drawing.Bitmap(ms);
                        // An image smaller than the size the reply declared is rejected. For
                        // example, declared 300x50 with an actual image of 300x40 is disposed and
                        // dropped.
                        if (image.Width < this.ActualWidth || image.Height < this.ActualHeight)
                        {
                            image.Dispose();
                            throw new ArgumentNullException("Response", "No ad available");
                        }
                        Response = image;
                    }
                }
                else // Text Add
                {
                    if (Response == null)
                    {
                        throw new ArgumentNullException("Response", "No ad available");
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns ImageAdResult.Empty on any failure. On success the result holds the bitmap and
        /// should be disposed by the caller.
        /// </summary>
        public ImageAdResult GetImageAd()
        {
            ImageAdResult result = ImageAdResult.Empty;
            // Screens wider than 350 pixels request size 2, others size 1.
            this.adSize = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width > 350 ? 2 : 1;
            try
            {
                string ActionUrl;
                object ImageMarkup;
                if (this.GetAd(out ActionUrl, out ImageMarkup))
                {
                    result = new ImageAdResult(ActionUrl, ImageMarkup as System.Drawing.Bitmap);
                }
            }
            catch
            {
            }
            return result;
        }

        public TextAdResult GetTextAd()
        {
            TextAdResult result = TextAdResult.Empty;
            // Size 0 selects the text branch of OnPostProcessResult.
            this.adSize = 0;
            try
            {
                string ActionUrl;
                object Text;
                if (this.GetAd(out ActionUrl, out Text))
                {
                    result = new TextAdResult(ActionUrl, Text as string);
                }
            }
            catch
            {
            }
            return result;
        }

    }

}

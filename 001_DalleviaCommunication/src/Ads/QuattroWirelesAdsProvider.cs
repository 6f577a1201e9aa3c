/*
 * Fetches one ad from a remote ad server as either a banner Bitmap or a text string, together with
 * its click-through URL. BaseAdsProvider's GetAd runs a fixed pipeline. It builds the request URL
 * from a format template and downloads the reply as UTF-8 text. The subclass then parses it into
 * Response, ActionUrl, TrackingPixels and the reported size, post-processes the result and
 * requests the tracking pixels. QuattroWirelessAdsProvider cuts these values out of the XML reply
 * by searching between markers, and for banners it downloads and size-checks the image. Its public
 * methods ask Session.Current.AltAdsProvider instead when GetAd reports no usable ad.
 */
using System;
using System.Text;
using System.IO;
using Dallevia.IO;
using Dallevia.Web;
using System.Drawing;
using String = Dallevia.IO.String;

namespace Dallevia.Communication.Ads
{
    /// <summary>
    /// Subclasses must supply OnParseResponse and may override the other steps, which all share the
    /// private request and response state below.
    /// </summary>
    public abstract class BaseAdsProvider
    {
        private WebService webService;
        private string publisherId;
        private string deviceOEM;
        private string deviceIP;
        private string deviceUID;
        private string apiVersion;
        /// <summary>
        /// Holds what the parse and post-process steps produce: a URL or text string, a Bitmap, or
        /// null when there is no ad.
        /// </summary>
        private object response;
        private int actualWidth;
        private int actualHeight;
        /// <summary>
        /// A composite format template that OnPrepareRequest fills into queryString; OnSendRequest
        /// sends a request only when that result is non-empty.
        /// </summary>
        private string queryStringRaw;
        private string queryString;
        private string responseRaw;
        private string actionUrl;
        private string[] trackingPixels;

        protected int ActualWidth
        {
            get { return actualWidth; }
            set { actualWidth = value; }
        }

        protected int ActualHeight
        {
            get { return actualHeight; }
            set { actualHeight = value; }
        }

        /// <summary>
        /// The setter passes each element through HttpUtility.HtmlDecode in place, so the array the
        /// caller assigned is changed as well; null is stored as is.
        /// </summary>
        protected string[] TrackingPixels
        {
            get { return trackingPixels; }
            set
            {
                trackingPixels = value;
                if (trackingPixels != null)
                {
                    for (int i = 0; i < trackingPixels.Length; i++)
                    {
                        trackingPixels[i] = HttpUtility.HtmlDecode(trackingPixels[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Non-empty values go through HttpUtility.HtmlDecode on every assignment; null and empty
        /// are stored unchanged.
        /// </summary>
        protected string ActionUrl
        {
            get { return actionUrl; }
            set 
            {
                actionUrl = value;
                if (!string.IsNullOrEmpty(actionUrl))
                {
                    actionUrl = HttpUtility.HtmlDecode(actionUrl);
                }
            }
        }

        protected string ResponseRaw
        {
            get { return responseRaw; }
        }

        protected string DeviceOEM
        {
            get { return deviceOEM; }
        }

        protected string DeviceIP
        {
            get { return deviceIP; }
        }

        protected string DeviceUID
        {
            get { return deviceUID; }
        }

        protected object Response
        {
            get { return response; }
            set { response = value; }
        }
        
        protected WebService WebService
        {
            get { return webService; }
        }

        protected BaseAdsProvider(string publisherId,
            string deviceOEM,
            string deviceIP,
            string deviceUID,
            string apiVersion,
            string queryStringRaw)
        {
            webService = new WebService();
            this.publisherId = publisherId;
            this.deviceOEM = deviceOEM;
            this.deviceIP = deviceIP;
            this.deviceUID = deviceUID;
            this.apiVersion = apiVersion;
            this.queryStringRaw = queryStringRaw;
        }

        protected abstract void OnParseResponse();

        /// <summary>
        /// Runs the five steps in order, and any exception stops the rest and is swallowed, keeping
        /// whatever state was set so far. Success needs both a non-empty action URL and a non-null
        /// Response, so a parse that sets only one of them reports no ad.
        /// </summary>
        protected bool GetAd(out string ActionUrl, out object AdObject)
        {
            try
            {
                OnPrepareRequest();
                OnSendRequest();
                OnParseResponse();
                OnPostProcessResult();
                OnFetchTrackingPixels();
            }
            catch { }
            
            ActionUrl = this.ActionUrl;
            AdObject = Response;
            return (!string.IsNullOrEmpty(ActionUrl) && AdObject != null);
        }

        protected virtual void OnPrepareRequest(params object[] parameters)
        {
            queryString = string.Format(queryStringRaw, parameters);
        }

        protected virtual void OnSendRequest()
        {
            if (!string.IsNullOrEmpty(queryString))
            {
                webService.Send(queryString, true);
                byte[] result = webService.Result as byte[];
                // The reply is always fetched as bytes and decoded here as UTF-8, giving the text
                // that OnParseResponse searches.
                responseRaw = Encoding.UTF8.GetString(result, 0, result.Length);
            }
        }
        protected virtual void OnPostProcessResult() { }
        protected virtual void OnFetchTrackingPixels()
        {
            if (TrackingPixels != null && TrackingPixels.Length > 0)
            {
                foreach (string trackingPixel in TrackingPixels)
                {
                    webService.Send(trackingPixel, true);
                }
            }
        }
    }
    /// <summary>
    /// Its request carries the publisher and ad-space ids, device address, device OEM string, ad
    /// type and API version. GetImageAd and GetTextAd choose the ad type and turn the pipeline's
    /// output into result objects.
    /// </summary>
    public class QuattroWirelessAdsProvider : BaseAdsProvider
    {
        
        public enum AdType
        {
            All,
            Image,
            Text
        }
        
        private const string QUERY_STRING = "http://ad.qwapi.com/adserver/render?pid={0}&sid={1}&uip={2}&ua={3}&fmt=XML&adm={4}&plc=top&fmtver={5}";
        private const string API_VERSION = "2.0";
        private const string PUBLISHER_ID = "YOUR_PUBLISHER_ID";
        private const string ADSPACE_ID = "YOUR_ADSPACE_ID";

        // HARDCODED!
        private string adType = "b%2Ct";

        public QuattroWirelessAdsProvider(
            string deviceOEM,
            string deviceIP,
            string deviceUID
            )
            : base(PUBLISHER_ID, deviceOEM, deviceIP, deviceUID, API_VERSION, QUERY_STRING)
        {}

        /// <summary>
        /// Clears the previous ad's URL, pixels and size first, so a failed parse cannot leave the
        /// last ad's values behind to make GetAd succeed.
        /// </summary>
        protected override void OnPrepareRequest(params object[] parameters)
        {
            ActionUrl = string.Empty;
            TrackingPixels = null;
            ActualWidth = 0;
            ActualHeight = 0;

            base.OnPrepareRequest(PUBLISHER_ID, ADSPACE_ID, DeviceIP, HttpUtility.UrlEncode(DeviceOEM), adType, API_VERSION);
        }

        /// <summary>
        /// Opening tags such as "&lt;url" and "&lt;clickUrl" are matched without their closing
        /// bracket, and the text is then cut at its first "http:". If "http:" is missing, IndexOf
        /// returns -1, Substring throws and GetAd skips the remaining steps. A non-numeric width
        /// also throws, after Response and ActionUrl are set. GetAd then returns true with a URL
        /// string, and GetImageAd rejects that because it is not a Bitmap.
        /// </summary>
        protected override void OnParseResponse()
        {
            if (ResponseRaw.IndexOf("type=\"banner\">") > 0)
            {
                string urlRaw = String.Substring(ResponseRaw, "<url", "</url>").Trim();
                Response = urlRaw.Substring(urlRaw.IndexOf("http:"));
                ActionUrl = String.Substring(ResponseRaw, "<clickUrl", "</clickUrl>").Trim();
                ActionUrl = ActionUrl.Substring(ActionUrl.IndexOf("http:"));
                TrackingPixels = String.Substrings(ResponseRaw, "<trackingPixelUrl>", "</trackingPixelUrl>");
                ActualWidth = Int32.Parse(String.Substring(ResponseRaw, "<width>", "</width>").Trim());
                ActualHeight = Int32.Parse(String.Substring(ResponseRaw, "<height>", "</height>").Trim());
            }
            else if (ResponseRaw.IndexOf("type=\"text\">") > 0)
            {
                string bodyText = String.Substring(ResponseRaw, "<bodyText>", "</bodyText>").Trim();
                Response = String.Substring(bodyText, "<![CDATA[", "]]>").Trim();
                ActionUrl = String.Substring(ResponseRaw, "<clickUrl", "</clickUrl>").Trim();
                ActionUrl = ActionUrl.Substring(ActionUrl.IndexOf("http:"));
                TrackingPixels = String.Substrings(ResponseRaw, "<trackingPixelUrl>", "</trackingPixelUrl>");
            }
            else
            {
                // Any other reply type yields no ad, so GetAd returns false.
                Response = null;
            }
        }

        /// <summary>
        /// Exceptions thrown here, including the deliberate ones, are caught inside this method, so
        /// GetAd still goes on to send the tracking pixels.
        /// </summary>
        protected override void OnPostProcessResult()
        {
            try
            {
                if (adType == "b")
                {
                    string bannerUrl = Response as string;
                    if (string.IsNullOrEmpty(bannerUrl))
                    {
                        throw new ArgumentNullException("Response", "No ad available");
                    }

                    bannerUrl = HttpUtility.HtmlDecode(bannerUrl);
                    
                    // Cleared before the download so that a failed request or a non-byte-array
                    // result leaves no ad rather than the bare image URL.
                    Response = null;
                    WebService.Send(bannerUrl, true);
                    if (WebService.Result is byte[])
                    {
                        // The bitmap reads its stream for as long as it lives, so the stream stays open.
                        MemoryStream result = new MemoryStream(WebService.Result as byte[]);
                        Bitmap bitmap = new Bitmap(result);
                        // Rejects images smaller than the reported size. For example, a banner
                        // reported as 300x50 that decodes as 300x40 is disposed, and Response
                        // stays null.
                        if (bitmap.Width < ActualWidth || bitmap.Height < ActualHeight)
                        {
                            bitmap.Dispose();
                            throw new ArgumentNullException("Response", "No ad available");
                        }
                        Response = bitmap;
                    }
                }
                else if (adType == "t")
                {
                    if (Response == null)
                    {
                        throw new ArgumentNullException("Response", "No ad available");
                    }
                }
                else
                {
                    throw new ArgumentNullException("format", "Unknown format");
                }
            }
            catch 
            { 

            }
        }

        /// <summary>
        /// A result is built only when GetAd succeeds and Response is a Bitmap; otherwise the
        /// alternate provider is asked. Any exception, even one from the alternate provider,
        /// returns ImageAdResult.Empty.
        /// </summary>
        public ImageAdResult GetImageAd()
        {
            ImageAdResult result = ImageAdResult.Empty;
            adType = "b";
            try
            {
                string AdActionUrl;
                object BannerObject;
                if (GetAd(out AdActionUrl, out BannerObject) && BannerObject is Bitmap)
                {
                    result = new ImageAdResult(AdActionUrl, BannerObject as Bitmap);
                }
                else
                {
                    result = Session.Current.AltAdsProvider.GetImageAd();
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Unlike GetImageAd, this does not check the type of Response, and a non-string Response
        /// becomes null through the as cast. Exceptions return TextAdResult.Empty.
        /// </summary>
        public TextAdResult GetTextAd()
        {
            TextAdResult result = TextAdResult.Empty;
            adType = "t";
            try
            {
                string AdActionUrl;
                object BannerObject;
                if (GetAd(out AdActionUrl, out BannerObject))
                {
                    result = new TextAdResult(AdActionUrl, BannerObject as string);
                }
                else
                {
                    result = Session.Current.AltAdsProvider.GetTextAd();
                }
            }
            catch { }
            return result;
        }
    }
}

/*
 * Displays one text ad in a scrolling label. The ad is fetched on a low-priority background thread
 * started from InitializeControls, and a click opens the ad's link if it is an http or https URL.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Dallevia.Communication;
using Dallevia.Communication.Ads;

namespace Dallevia.MobileControls
{
    public class TextAd : ScrollingLabel
    {
        /// <summary>
        /// Set by the background thread and read by OnClick on the UI thread; until the fetch
        /// completes it holds its default value.
        /// </summary>
        TextAdResult _ad;
        public TextAd()
        {
            this.Name = "lblTextAd";
        }

        void LoadAd()
        {
            // The ad is fetched on the background thread that InitializeControls starts.
            try
            {
                _ad = Session.Current.AdsProvider.GetTextAd();
            }
            catch { }
        }

        protected override void InitializeControls()
        {
            base.InitializeControls();

            Thread adThread = new Thread(LoadAd);
            // Below-normal priority keeps the network fetch from competing with UI painting.
            adThread.Priority = ThreadPriority.BelowNormal;
            adThread.Start();
        }

        protected override void OnClick(EventArgs e)
        {
            if (!_ad.IsEmpty && IsWebLink(_ad.ActionUrl))
            {
                Process.Start(_ad.ActionUrl, null);
            }
            base.OnClick(e);
        }

        private static bool IsWebLink(string url)
        {
            if (string.IsNullOrEmpty(url)) return false;
            Uri uri;
            try
            {
                uri = new Uri(url);
            }
            catch (UriFormatException)
            {
                return false;
            }
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }
    }
}

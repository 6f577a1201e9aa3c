// Stand-in for the ad networks (Quattro Wireless, Smaato and Dallevia's own ad server) and the
// Dallevia market server, which cannot be had here. Each answer holds what the client's ad
// providers look for by substring search, and serves the banner pictures, tracking pixels and
// landing pages it names. Successive calls rotate among a few ads.
using System.Drawing;

namespace MarketServer
{
    class Ads
    {
        static readonly string[] QuattroTexts = { "Quattro: Read the news on your phone, free", "Quattro: Cheaper calls abroad, tap here", "Quattro: Win a new Pocket PC today" };
        static readonly string[] DalleviaTexts = { "Dallevia: Rate the apps you use", "Dallevia: New games every week", "Dallevia: Invite a friend to Dallevia" };
        static readonly string[] SmaatoTexts = { "Smaato: Travel deals for the weekend", "Smaato: Ringtones for every taste", "Smaato: Your city guide in your pocket" };
        const string Xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";

        readonly bool _Quattro;
        int _QuattroNext, _DalleviaNext, _SmaatoNext;

        public Ads(bool quattro)
        {
            _Quattro = quattro;
        }

        // The answer for an ad network's URL, or null if the request is none of theirs.
        public Answer Serve(Request r)
        {
            string path = r.Path.ToLowerInvariant();
            switch (r.Host)
            {
                case "ad.qwapi.com":
                    if (path == "/adserver/render") return Quattro(r["adm"]);
                    if (path.StartsWith("/banners/")) return Banner(r, 216, 36, Color.SteelBlue);
                    break;
                case "www.store.example":
                    if (path == "/servead.php") return Dallevia(r["res"]);
                    if (path.StartsWith("/adimg/")) return Banner(r, 216, 36, Color.SeaGreen);
                    break;
                case "soma.smaato.com":
                    if (path == "/oapi/reqad.jsp") return Smaato(r["format"], r["width"], r["height"]);
                    if (path.StartsWith("/img/")) return Banner(r, 216, 36, Color.DarkOrange);
                    break;
                default:
                    return null;
            }
            if (path == "/track" || path == "/beacon") return new Answer { ContentType = "image/gif", Body = Pixel };
            if (path == "/click") return Answer.Html("<html><body><h1>" + r.Host + " ad " + r["ad"] + "</h1></body></html>");
            return Answer.NotFound();
        }

        // Quattro Wireless: adm=t a text ad, otherwise a 216x36 banner.
        Answer Quattro(string adm)
        {
            if (!_Quattro)
            {
                return Answer.Xml(Xml + "<QWAdResponse><status>no ad</status></QWAdResponse>");
            }
            int n = _QuattroNext++ % 3 + 1;
            string click = "<clickUrl>http://ad.qwapi.com/click?ad=" + n + "&amp;src=dallevia</clickUrl>";
            string pixels = "<trackingPixelUrl>http://ad.qwapi.com/track?ad=" + n + "&amp;ev=view</trackingPixelUrl>"
                + "<trackingPixelUrl>http://ad.qwapi.com/track?ad=" + n + "&amp;ev=serve</trackingPixelUrl>";
            if (adm == "t")
            {
                return Answer.Xml(Xml + "<QWAdResponse><ad id=\"" + n + "\" type=\"text\"><bodyText><![CDATA[" + QuattroTexts[n - 1]
                    + "]]></bodyText>" + click + pixels + "</ad></QWAdResponse>");
            }
            return Answer.Xml(Xml + "<QWAdResponse><ad id=\"" + n + "\" type=\"banner\"><url>http://ad.qwapi.com/banners/" + n
                + ".png?w=216&amp;h=36</url>" + click + pixels + "<width>216</width><height>36</height></ad></QWAdResponse>");
        }

        // Dallevia's own ad server: res=0 a text ad, res=1 a 216x36 banner, res=2 a 300x50 one.
        Answer Dallevia(string res)
        {
            int n = _DalleviaNext++ % 3 + 1;
            string action = "<actionUrl>http://www.store.example/click?ad=" + n + "</actionUrl>";
            switch (res)
            {
                case "0":
                    return Answer.Xml(Xml + "<dalleviaAds><ad id=\"" + n + "\" type=\"text\"><adText><![CDATA[" + DalleviaTexts[n - 1]
                        + "]]></adText>" + action + "</ad></dalleviaAds>");
                case "1":
                case "2":
                    int w = res == "1" ? 216 : 300, h = res == "1" ? 36 : 50;
                    return Answer.Xml(Xml + "<dalleviaAds><ad id=\"" + n + "\" type=\"banner\"><imageUrl>http://www.store.example/adimg/" + n
                        + ".png?w=" + w + "&amp;h=" + h + "</imageUrl>" + action + "<width>" + w + "</width><height>" + h + "</height></ad></dalleviaAds>");
                default:
                    return Answer.Xml(Xml + "<dalleviaAds></dalleviaAds>");
            }
        }

        // Smaato: format=TXT a text ad, otherwise an image of the asked width and height (216x36
        // when not given). The ad's width="" comes before any other in the answer.
        Answer Smaato(string format, string width, string height)
        {
            int n = _SmaatoNext++ % 3 + 1;
            string action = "<action target=\"http://soma.smaato.com/click?ad=" + n + "\"/>";
            string beacons = "<beacons><beacon>http://soma.smaato.com/beacon?ad=" + n + "&amp;ev=imp</beacon></beacons>";
            if (format == "TXT")
            {
                return Answer.Xml(Xml + "<response><status>success</status><ads><ad id=\"" + n + "\" type=\"TXT\"><adtext>" + SmaatoTexts[n - 1]
                    + "</adtext>" + action + beacons + "</ad></ads></response>");
            }
            int w, h;
            if (!int.TryParse(width, out w) || w < 1 || w > 1024) w = 216;
            if (!int.TryParse(height, out h) || h < 1 || h > 1024) h = 36;
            return Answer.Xml(Xml + "<response><status>success</status><ads><ad id=\"" + n + "\" type=\"IMG\" width=\"" + w + "\" height=\"" + h
                + "\"><link>http://soma.smaato.com/img/" + n + ".png?w=" + w + "&amp;h=" + h + "</link>" + action + beacons + "</ad></ads></response>");
        }

        // A banner picture: w x h from the query (or the default size), one shade per ad number.
        static Answer Banner(Request r, int w, int h, Color baseColour)
        {
            int n, qw, qh;
            int.TryParse(System.IO.Path.GetFileNameWithoutExtension(r.Path), out n);
            if (int.TryParse(r["w"], out qw) && qw > 0 && qw <= 1024) w = qw;
            if (int.TryParse(r["h"], out qh) && qh > 0 && qh <= 1024) h = qh;
            int shade = (n % 3) * 30;
            Color c = Color.FromArgb(System.Math.Max(0, baseColour.R - shade), System.Math.Max(0, baseColour.G - shade), System.Math.Max(0, baseColour.B - shade));
            return new Answer { ContentType = "image/png", Body = Images.Png(w, h, c) };
        }

        // A 1x1 transparent GIF.
        static readonly byte[] Pixel = System.Convert.FromBase64String("R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7");
    }
}

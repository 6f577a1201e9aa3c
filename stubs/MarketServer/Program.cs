// Stand-in for the Dallevia market server and the ad networks (Quattro Wireless, Smaato and
// Dallevia's own ad server), which cannot be had here. One HttpListener answers them all: the
// client runs with http_proxy=http://127.0.0.1:PORT, so every absolute URL it asks for arrives
// here as a proxy request, and the answer is chosen by host and path.
//
//   mono MarketServer.exe [--port N] [--market-version V] [--market-link URL]
//                         [--no-quattro-ads] [--catalogue PATH] [--verbose]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace MarketServer
{
    // One request: host and path of the URL asked for, its parameters (query string and
    // form body together) and its headers.
    class Request
    {
        public string Method, Host, Path;
        public Dictionary<string, string> Params = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public NameValueCollection Headers;

        public string this[string name]
        {
            get { string v; return Params.TryGetValue(name, out v) ? v : ""; }
        }

        public static Request From(HttpListenerRequest r)
        {
            Request req = new Request { Method = r.HttpMethod, Host = r.Url.Host.ToLowerInvariant(), Path = r.Url.AbsolutePath };
            req.Headers = r.Headers;
            // RawUrl is the whole absolute URL for a proxy request, the path otherwise.
            int q = r.RawUrl.IndexOf('?');
            if (q >= 0)
            {
                req.AddParams(r.RawUrl.Substring(q + 1));
            }
            if (r.HasEntityBody)
            {
                using (StreamReader body = new StreamReader(r.InputStream, Encoding.UTF8))
                {
                    req.AddParams(body.ReadToEnd());
                }
            }
            return req;
        }

        // The client joins key=value pairs with '&' and does not encode the values, so this is
        // lenient: a piece with no '=' belongs to the value before it (a value holding '&').
        void AddParams(string s)
        {
            string last = null;
            foreach (string piece in s.Split('&'))
            {
                int eq = piece.IndexOf('=');
                if (eq < 0)
                {
                    if (last != null) Params[last] += "&" + Unescape(piece);
                    continue;
                }
                last = Unescape(piece.Substring(0, eq));
                Params[last] = Unescape(piece.Substring(eq + 1));
            }
        }

        static string Unescape(string s)
        {
            try { return Uri.UnescapeDataString(s); } catch { return s; }
        }
    }

    // One answer: status, content type and body.
    class Answer
    {
        public int Status = 200;
        public string ContentType;
        public byte[] Body;

        public static Answer Xml(string xml)
        {
            return new Answer { ContentType = "text/xml; charset=utf-8", Body = Encoding.UTF8.GetBytes(xml) };
        }

        public static Answer Html(string html)
        {
            return new Answer { ContentType = "text/html; charset=utf-8", Body = Encoding.UTF8.GetBytes(html) };
        }

        public static Answer Png(int width, int height, int seed)
        {
            return new Answer { ContentType = "image/png", Body = Images.Png(width, height, seed) };
        }

        public static Answer Error(int status, string text)
        {
            return new Answer { Status = status, ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(text + "\n") };
        }

        public static Answer NotFound()
        {
            return Error(404, "Not found");
        }
    }

    static class Program
    {
        static Market _Market;
        static Ads _Ads;
        static bool _Verbose;

        public static bool Verbose { get { return _Verbose; } }

        static int Main(string[] args)
        {
            int port = 8765;
            string marketVersion = "1.0.0.0";
            string marketLink = "http://mirror.example.net/dallevia/setup.cab";
            string cataloguePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.xml");
            bool quattroAds = true;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--port": port = int.Parse(args[++i]); break;
                        case "--market-version": marketVersion = args[++i]; break;
                        case "--market-link": marketLink = args[++i]; break;
                        case "--catalogue": cataloguePath = args[++i]; break;
                        case "--no-quattro-ads": quattroAds = false; break;
                        case "--verbose": _Verbose = true; break;
                        default: throw new ArgumentException("unknown option " + args[i]);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("MarketServer: " + e.Message);
                Console.Error.WriteLine("usage: MarketServer.exe [--port N] [--market-version V] [--market-link URL] [--no-quattro-ads] [--catalogue PATH] [--verbose]");
                return 2;
            }

            Catalogue catalogue = Catalogue.Load(cataloguePath);
            _Market = new Market(catalogue, marketVersion, marketLink);
            _Ads = new Ads(quattroAds);

            // The HttpListener takes the requests on an inner port, from the front door on the
            // public one (Front.cs), which also answers https. A wildcard prefix, so that requests
            // for any host (proxy requests) are taken.
            int inner = Front.FreePort();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + inner + "/");
            listener.Start();
            Front.Start(port, inner, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalog.example.pfx"));
            Console.WriteLine("MarketServer listening on " + port);
            Console.Out.Flush();

            // One request at a time: the state needs no locks and every answer is quick.
            while (true)
            {
                Handle(listener.GetContext());
            }
        }

        static void Handle(HttpListenerContext context)
        {
            IPEndPoint remote = null;
            try { remote = context.Request.RemoteEndPoint; } catch { }

            Answer answer;
            try
            {
                // The wildcard listens on every interface: serve this machine only.
                answer = remote != null && !IPAddress.IsLoopback(remote.Address)
                    ? Answer.Error(403, "Forbidden")
                    : Route(Request.From(context.Request));
            }
            catch (Exception e)
            {
                answer = Answer.Error(500, e.ToString());
            }
            if (_Verbose)
            {
                Console.Error.WriteLine("{0} {1} -> {2} ({3} bytes)", context.Request.HttpMethod, context.Request.RawUrl,
                    answer.Status, answer.Body.Length);
                if (answer.Status == 500) Console.Error.WriteLine(Encoding.UTF8.GetString(answer.Body));
            }
            try
            {
                HttpListenerResponse response = context.Response;
                response.StatusCode = answer.Status;
                response.ContentType = answer.ContentType;
                response.ContentLength64 = answer.Body.Length;
                response.OutputStream.Write(answer.Body, 0, answer.Body.Length);
                response.Close();
            }
            catch (Exception e)
            {
                if (_Verbose) Console.Error.WriteLine("  answer not sent: " + e.Message);
                try { context.Response.Abort(); } catch { }
            }
        }

        static Answer Route(Request r)
        {
            // The market API stands at http://catalog.example/users/api/<name>/ (any host is taken).
            const string api = "/users/api/";
            if (r.Path.StartsWith(api, StringComparison.OrdinalIgnoreCase))
            {
                return _Market.Call(r.Path.Substring(api.Length).Trim('/').ToLowerInvariant(), r);
            }
            Answer ad = _Ads.Serve(r);
            if (ad != null)
            {
                return ad;
            }
            if (r.Path.StartsWith("/screenshots/", StringComparison.OrdinalIgnoreCase) && r.Path.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
            {
                return Answer.Png(168, 206, Images.Seed(Path.GetFileNameWithoutExtension(r.Path)));
            }
            if (r.Method == "GET" && r.Path.EndsWith(".cab", StringComparison.OrdinalIgnoreCase))
            {
                return Cab();
            }
            return Answer.NotFound();
        }

        // Every .cab (application mirrors and the market's setup.cab) is the stand-in installer,
        // built beside this program from stubs/Installer.
        static Answer Cab()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Installer.exe");
            if (!File.Exists(path))
            {
                return Answer.Error(500, "Installer.exe is missing beside MarketServer.exe");
            }
            return new Answer { ContentType = "application/octet-stream", Body = File.ReadAllBytes(path) };
        }
    }
}

// Stand-in for the Dallevia market server (and the ad networks), which cannot be had here.
// The front door on the public port. HttpListener cannot take CONNECT, which the client sends
// through its proxy for an https URL: this answers it, decrypts the tunnel with the stand-in's
// certificate (catalog.example.pfx beside MarketServer.exe) and relays it to the HttpListener on
// an inner port. Any other request is relayed as it came.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace MarketServer
{
    static class Front
    {
        static X509Certificate2 _Certificate;
        static int _Inner;

        // A free loopback port for the HttpListener.
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static void Start(int port, int inner, string certificatePath)
        {
            _Inner = inner;
            // Without the certificate plain http still works; a CONNECT then fails.
            if (File.Exists(certificatePath)) _Certificate = new X509Certificate2(certificatePath, "");
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        static void Serve(TcpClient client)
        {
            TcpClient inner = null;
            try
            {
                Stream stream = client.GetStream();
                byte[] head = ReadHead(stream);
                inner = new TcpClient(IPAddress.Loopback.ToString(), _Inner);
                string line = Encoding.ASCII.GetString(head).Split('\r')[0];
                if (line.StartsWith("CONNECT ", StringComparison.OrdinalIgnoreCase))
                {
                    if (Program.Verbose) Console.Error.WriteLine(line);
                    byte[] ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                    stream.Write(ok, 0, ok.Length);
                    SslStream tls = new SslStream(stream);
                    tls.AuthenticateAsServer(_Certificate);
                    stream = tls;
                    head = null;
                }
                // Keep-alive: both ways until either side closes, then close both.
                Stream to = inner.GetStream();
                new Thread(() => Requests(stream, to, head, client, inner)) { IsBackground = true }.Start();
                Copy(to, stream, client, inner);
            }
            catch (Exception e)
            {
                if (Program.Verbose) Console.Error.WriteLine("  front: " + e.Message);
                client.Close();
                if (inner != null) inner.Close();
            }
        }

        // The request head, up to its blank line (or the end of the stream).
        static byte[] ReadHead(Stream stream)
        {
            MemoryStream head = new MemoryStream();
            int b, matched = 0;
            while (matched < 4 && head.Length < 65536 && (b = stream.ReadByte()) >= 0)
            {
                head.WriteByte((byte)b);
                matched = b == "\r\n\r\n"[matched] ? matched + 1 : b == '\r' ? 1 : 0;
            }
            return head.ToArray();
        }

        // The client's requests, one at a time. A request with neither Content-Length nor
        // Transfer-Encoding has no body, as a server reads it; Mono's HttpWebRequest sends the
        // logout, a POST with no parameters, that way, and the HttpListener would answer it 411, so
        // it gets "Content-Length: 0".
        static void Requests(Stream from, Stream to, byte[] head, TcpClient a, TcpClient b)
        {
            byte[] buffer = new byte[16384];
            try
            {
                while ((head = head ?? ReadHead(from)).Length > 0)
                {
                    string text = Encoding.ASCII.GetString(head);
                    if (Regex.IsMatch(text, @"\r\nTransfer-Encoding:", RegexOptions.IgnoreCase))
                    {
                        to.Write(head, 0, head.Length);
                        Copy(from, to, a, b);
                        return;
                    }
                    Match length = Regex.Match(text, @"\r\nContent-Length:\s*(\d+)", RegexOptions.IgnoreCase);
                    if (!length.Success)
                    {
                        head = Encoding.ASCII.GetBytes(text.Substring(0, text.Length - 2) + "Content-Length: 0\r\n\r\n");
                    }
                    to.Write(head, 0, head.Length);
                    int n;
                    for (long left = length.Success ? long.Parse(length.Groups[1].Value) : 0; left > 0 && (n = from.Read(buffer, 0, (int)Math.Min(left, buffer.Length))) > 0; left -= n)
                    {
                        to.Write(buffer, 0, n);
                    }
                    to.Flush();
                    head = null;
                }
            }
            catch { }
            a.Close();
            b.Close();
        }

        static void Copy(Stream from, Stream to, TcpClient a, TcpClient b)
        {
            byte[] buffer = new byte[16384];
            try
            {
                int n;
                while ((n = from.Read(buffer, 0, buffer.Length)) > 0)
                {
                    to.Write(buffer, 0, n);
                    to.Flush();
                }
            }
            catch { }
            a.Close();
            b.Close();
        }
    }
}

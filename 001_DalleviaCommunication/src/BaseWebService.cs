/*
 * Sends HTTP requests, stores the replies as text or raw bytes, and parses text replies as XML of
 * a fixed shape. SendRequestEx builds the request from a URL, a method, "Name:value" header
 * strings and "key=value" parameter strings. It puts parameters in the query for GET or in a form
 * body for POST, and stores the reply in _ResponseString or _ResponseBytes. ParseResponse then
 * opens a forward-only XmlReader over the stored string, reads the interface name and the request
 * status, and throws typed exceptions for error replies. The reader stays open so subclasses can
 * keep reading until EndResponse closes it.
 */
namespace Dallevia.Communication
{
    using Dallevia;
    using System;
    using System.IO;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Xml;

    public abstract class BaseWebService
    {
        /// <summary>
        /// Filled only by binary requests; text requests leave it as it was.
        /// </summary>
        protected byte[] _ResponseBytes;
        protected string _InterfaceType = string.Empty;
        /// <summary>
        /// Shared forward-only reader: each parse step continues from where the previous one
        /// stopped, so the order of reads matters.
        /// </summary>
        protected XmlReader _XMLReader;
        protected XmlReaderSettings _Settings;
        private StringReader _StringReader;
        /// <summary>
        /// Starts as Invalid and becomes Valid only when the reply's status element says "valid".
        /// </summary>
        protected RequestStatus _RequestStatus = RequestStatus.Invalid;
        private string _ResponseString = string.Empty;

        internal BaseWebService()
        {
            this._Settings = new XmlReaderSettings();
            this._Settings.ConformanceLevel = ConformanceLevel.Document;
            // Whitespace is skipped so that the single Read in ParseInterface lands on the element
            // after "interface" and not on a whitespace node.
            this._Settings.IgnoreWhitespace = true;
            this._Settings.IgnoreComments = true;
            this._Settings.ValidationType = ValidationType.None;
            this._InterfaceType = string.Empty;
        }

        protected virtual void EndResponse()
        {
            // Both readers are released and set to null, so a later ParseResponse starts fresh; a
            // second call does nothing.
            if (this._XMLReader != null)
            {
                this._XMLReader.Close();
                this._XMLReader.Dispose();
                this._XMLReader = null;
            }
            if (this._StringReader != null)
            {
                this._StringReader.Close();
                this._StringReader.Dispose();
                this._StringReader = null;
            }
        }

        /// <summary>
        /// Joins the parameters with "&amp;" and encodes them as UTF-8, dropping any entry that
        /// ends in "=". For {"a=1","b=","c=2"} the body is "a=1&amp;c=2". Returns false, with Bytes
        /// null, when the array is null or empty or every entry was dropped.
        /// </summary>
        private bool GetParametersBytes(string[] Parameters, out byte[] Bytes)
        {
            Bytes = null;
            if ((Parameters != null) && (Parameters.Length > 0))
            {
                StringBuilder ParametersBuffer = new StringBuilder();
                for (int i = 0; i < Parameters.Length; i++)
                {
                    if (!Parameters[i].EndsWith("="))
                    {
                        if (ParametersBuffer.Length > 0)
                        {
                            ParametersBuffer.Append("&");
                        }
                        ParametersBuffer.Append(Parameters[i]);
                    }
                }
                if (ParametersBuffer.Length > 0)
                {
                    Bytes = Encoding.UTF8.GetBytes(ParametersBuffer.ToString());
                    return true;
                }
                return false;
            }
            return false;
        }

        private void ParseInterface()
        {
            InvalidResponseException ex;
            if (this._XMLReader == null)
            {
                ArgumentNullException ex2 = new ArgumentNullException("_XMLReader");
                throw ex2;
            }
            // The first node after the "interface" element must be a "name" element, and its text,
            // lowercased, becomes _InterfaceType; any other shape throws InvalidResponseException.
            if (this._XMLReader.ReadToFollowing("interface") && (this._XMLReader.Read() && (this._XMLReader.Name == "name")))
            {
                this._InterfaceType = this._XMLReader.ReadString().ToLower();
            }
            else
            {
                ex = new InvalidResponseException();
                throw ex;
            }
        }

        /// <summary>
        /// Parses Request status
        /// </summary>
        private void ParseRequestStatus()
        {
            if (this._XMLReader == null)
            {
                ArgumentNullException ex2 = new ArgumentNullException("_XMLReader");
                throw ex2;
            }
            // Searches forward from the interface name, so it must run after ParseInterface. A
            // status other than "valid" or "invalid" throws nothing and leaves _RequestStatus
            // unchanged.
            if (this._XMLReader.ReadToFollowing("status"))
            {
                string result = this._XMLReader.ReadString().ToLower();
                if (result == "valid")
                {
                    this._RequestStatus = RequestStatus.Valid;
                }
                else if (result == "invalid")
                {
                    this._RequestStatus = RequestStatus.Invalid;
                    ErrorCode UnknownError = ErrorCode.UnknownError;
                    string Message = string.Empty;
                    // Code and message are optional. The code stays UnknownError when absent, and
                    // an unparseable code becomes 0 through StringToInt before the cast.
                    if (this._XMLReader.ReadToFollowing("error"))
                    {
                        if (this._XMLReader.ReadToFollowing("code"))
                        {
                            UnknownError = (ErrorCode) RemoteObject.StringToInt(this._XMLReader.ReadString());
                        }
                        if (this._XMLReader.ReadToFollowing("message"))
                        {
                            Message = this._XMLReader.ReadString();
                        }
                    }
                    // Only this exact message text, with this casing, maps to the authorization
                    // exception; any other error becomes InvalidRequestException with the code and
                    // message.
                    if (Message == "Invalid authorization")
                    {
                        InvalidAuthorizationException ex3 = new InvalidAuthorizationException();
                        throw ex3;
                    }
                    InvalidRequestException ex = new InvalidRequestException(UnknownError, Message);
                    throw ex;
                }
            }
            else
            {
                InvalidResponseException ex = new InvalidResponseException(this._InterfaceType);
                throw ex;
            }
        }

        protected virtual void ParseResponse()
        {
            // Throws when no text reply has been stored; a binary request does not fill
            // _ResponseString.
            if (string.IsNullOrEmpty(this._ResponseString))
            {
                ArgumentNullException ex = new ArgumentNullException("_ResponseString");
                throw ex;
            }
            this._StringReader = new StringReader(this._ResponseString);
            this._XMLReader = XmlReader.Create(this._StringReader, this._Settings);
            // Interface must be read before status because the reader only moves forward.
            this.ParseInterface();
            this.ParseRequestStatus();
        }

        protected virtual void SendRequest(string RequestUrl, RequestMethod RequestMethod)
        {
            this.SendRequest(RequestUrl, RequestMethod, null);
        }

        protected virtual void SendRequest(string RequestUrl, RequestMethod RequestMethod, string[] Parameters)
        {
            this.SendRequestEx(RequestUrl, RequestMethod, null, Parameters, false);
        }

        protected virtual void SendRequestEx(string RequestUrl, RequestMethod RequestMethod, string[] Headers)
        {
            this.SendRequestEx(RequestUrl, RequestMethod, Headers, null, false);
        }

        protected virtual void SendRequestEx(string RequestUrl, RequestMethod RequestMethod, string[] Headers, string[] Parameters, bool BinaryResponse)
        {
            if (string.IsNullOrEmpty(RequestUrl))
            {
                ArgumentNullException ex2 = new ArgumentNullException("RequestUrl");
                throw ex2;
            }
            // For GET, each parameter is appended as given: after "?" if the URL has none yet,
            // otherwise after "&". So "/list" with {"a=1","b=2"} becomes "/list?a=1&b=2". Entries
            // ending in "=" are kept here, unlike in POST bodies.
            if ((RequestMethod == RequestMethod.GET) && ((Parameters != null) && (Parameters.Length > 0)))
            {
                foreach (string Parameter in Parameters)
                {
                    if (RequestUrl.IndexOf("?") == -1)
                    {
                        RequestUrl = RequestUrl + "?" + Parameter;
                    }
                    else
                    {
                        RequestUrl = RequestUrl + "&" + Parameter;
                    }
                }
            }
            HttpWebRequest HttpRequest = (HttpWebRequest) WebRequest.Create(RequestUrl);
            // Timeout is in milliseconds, so GetRequestStream and GetResponse wait up to 15
            // seconds before throwing a WebException.
            HttpRequest.Timeout = 15000;
            HttpRequest.Method = RequestMethod.ToString();
            if ((Headers != null) && (Headers.Length > 0))
            {
                foreach (string Header in Headers)
                {
                    // Splits at the first colon only, so values may contain colons. The value is
                    // not trimmed, so "Accept: text/xml" sets " text/xml". Entries without a colon
                    // are ignored.
                    string[] HeaderParts = Header.Split(new char[] { ':' }, 2);
                    if (HeaderParts.Length == 2)
                    {
                        // Restricted headers go through their dedicated properties because
                        // HttpWebRequest rejects them in Headers.Add; all other names are passed
                        // to Headers.Add as the original string.
                        switch (HeaderParts[0])
                        {
                            case "User-Agent":
                            {
                                HttpRequest.UserAgent = HeaderParts[1];
                                break;
                            }
                            case "Transfer-Encoding":
                            {
                                HttpRequest.TransferEncoding = HeaderParts[1];
                                break;
                            }
                            case "Referer":
                            {
                                HttpRequest.Referer = HeaderParts[1];
                                break;
                            }
                            case "Expect":
                            {
                                HttpRequest.Expect = HeaderParts[1];
                                break;
                            }
                            case "Content-Type":
                            {
                                HttpRequest.ContentType = HeaderParts[1];
                                break;
                            }
                            case "Content-Length":
                            {
                                // int.Parse throws FormatException on a non-numeric value, which
                                // ends the request before it is sent.
                                HttpRequest.ContentLength = int.Parse(HeaderParts[1].ToString());
                                break;
                            }
                            case "Connection":
                            {
                                HttpRequest.Connection = HeaderParts[1];
                                break;
                            }
                            case "Accept":
                            {
                                HttpRequest.Accept = HeaderParts[1];
                                break;
                            }
                            default:
                            {
                                HttpRequest.Headers.Add(Header);
                                break;
                            }
                        }
                    }
                }
            }
            // A form body is written only for POST with at least one kept parameter. It overrides
            // any Content-Type given in the headers above and sets the length from the encoded
            // bytes.
            if ((RequestMethod == RequestMethod.POST) && this.GetParametersBytes(Parameters, out byte[] Bytes))
            {
                HttpRequest.AllowWriteStreamBuffering = true;
                HttpRequest.ContentType = "application/x-www-form-urlencoded";
                HttpRequest.ContentLength = Bytes.Length;
                using (Stream RequestStream = HttpRequest.GetRequestStream())
                {
                    RequestStream.Write(Bytes, 0, Bytes.Length);
                }
            }
            using (HttpWebResponse HttpResponse = (HttpWebResponse) HttpRequest.GetResponse())
            {
                if (!BinaryResponse)
                {
                        using (StreamReader urlSR = new StreamReader(HttpResponse.GetResponseStream(), Encoding.UTF8))
                    {
                        this._ResponseString = urlSR.ReadToEnd().Trim();
                    }
                    // Text before the XML declaration is cut off when the declaration is not at
                    // the start; e.g. "ab<?xml" gives index 2, and the string then starts at
                    // "<?xml". This path also drops the last character, then appends ">" if the
                    // result no longer ends with one. When the declaration is at index 0 or
                    // absent, the string stays as read.
                    int _RemoveIndex = this._ResponseString.IndexOf("<?xml");
                    if (_RemoveIndex > 0)
                    {
                        this._ResponseString = this._ResponseString.Substring(_RemoveIndex, (this._ResponseString.Length - _RemoveIndex) - 1).Trim();
                        if (!this._ResponseString.EndsWith(">"))
                        {
                            this._ResponseString = this._ResponseString + ">";
                        }
                    }
                }
                else
                {
                    // Copies the stream in 10240-byte chunks until Read returns 0, so the whole
                    // body is held in memory in _ResponseBytes.
                    int BufferSize = 10240;
                    int BytesRead = 0;
                    byte[] Buffer = new byte[BufferSize];
                    using (BinaryReader ResponseBinaryReader = new BinaryReader(HttpResponse.GetResponseStream()))
                    {
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            while ((BytesRead = ResponseBinaryReader.Read(Buffer, 0, BufferSize)) > 0)
                            {
                                memoryStream.Write(Buffer, 0, BytesRead);
                            }
                            this._ResponseBytes = memoryStream.ToArray();
                        }
                    }
                }
            }
        }
    }
}

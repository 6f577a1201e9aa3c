/*
 * Sends HTTP requests to the server through one shared instance and turns each XML reply into a
 * typed Result. Callers fill Headers, Parameters and Method, then call Send, which flattens them
 * into string arrays for SendRequestEx and then keeps the raw bytes or runs ParseResponse.
 * ParseResponse picks a parser by _InterfaceType; each parser walks _XMLReader forward with
 * ReadToFollowing, and a null Result becomes an InvalidResponseException. After each Send the
 * headers, parameters, response bytes and method are reset. A rejected authorization triggers a
 * relogin and a resend with the saved parameters.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;
using Dallevia.Communication.Data;
using Dallevia.IO;

namespace Dallevia.Communication
{
    public class WebService : BaseWebService
    {
        #region Singleton Implementation

        /// <summary>
        /// The instance handed out by Request. The constructor is internal, so other code in the
        /// assembly can still create separate instances.
        /// </summary>
        private static WebService _Instance;

        /// <summary>
        /// Starts with empty header and parameter maps and GET, the same state that Send's finally
        /// restores.
        /// </summary>
        internal WebService()
        {
            _RequestHeaders = new Dictionary<string, string>();
            _RequestParameters = new Dictionary<string, string>();
            _RequestMethod = RequestMethod.GET;
        }

        /// <summary>
        /// On first access this also sets ServicePointManager.Expect100Continue to false for the
        /// whole process. POST requests then no longer send an "Expect: 100-continue" header and
        /// wait for an interim reply.
        /// </summary>
        public static WebService Request
        {
            get
            {
                if (_Instance == null)
                {
                    ServicePointManager.Expect100Continue = false;
                    _Instance = new WebService();
                }
                return _Instance;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returned by reference, so callers add entries directly. Entries build up until the next
        /// Send clears them, and Dictionary.Add throws when a key is already present.
        /// </summary>
        public Dictionary<string, string> Headers
        {
            get { return _RequestHeaders; }
        }
        
        /// <summary>
        /// Shares the rules of Headers; Send joins each entry as "key=value" without encoding it
        /// here.
        /// </summary>
        public Dictionary<string, string> Parameters
        {
            get { return _RequestParameters; }
        }
        
        public RequestMethod Method
        {
            get { return _RequestMethod; }
            set { _RequestMethod = value; }
        }

        /// <summary>
        /// Text replies hold the parser's output (a bool, string, string array or data object), and
        /// binary replies hold the response bytes.
        /// </summary>
        public object Result
        {
            get { return _FunctionResult; }
            private set { _FunctionResult = value; }
        }

        #endregion

        protected object _FunctionResult;

        private Dictionary<string, string> _RequestHeaders;
        
        private Dictionary<string, string> _RequestParameters;
        
        private RequestMethod _RequestMethod;

        /// <summary>
        /// Result is cleared first so that a parser which finds nothing cannot leave the previous
        /// call's value in place and get past the null check at the end. EndResponse runs in the
        /// finally whether parsing succeeds or throws.
        /// </summary>
        protected override void ParseResponse()
        {
            try
            {
                base.ParseResponse();
                Result = null;

                // "software" and "my_software" share one parser, and both look for a <software>
                // element.
                switch (_InterfaceType)
                {
                    case "registration":
                        ParseResponse_Registration();
                        break;
                    case "login":
                        ParseResponse_Login();
                        break;
                    case "logout":
                        ParseResponse_Logout();
                        break;
                    case "edituser":
                        ParseResponse_EditUser();
                        break;
                    case "lostpassword":
                        ParseResponse_LostPassword();
                        break;
                    case "categories":
                        ParseResponse_Categories();
                        break;
                    case "software":
                    case "my_software":
                        ParseResponse_ApplicationList("software");
                        break;
                    case "search":
                        ParseResponse_ApplicationList("search");
                        break;
                    case "software_details":
                        ParseResponse_AppDetails();
                        break;
                    case "post_review":
                        ParseResponse_PostReview();
                        break;
                    case "software_reviews":
                        ParseResponse_AppReviews();
                        break;
                    case "install":
                        ParseResponse_MarkAsInstalled();
                        break;
                    case "uninstall":
                        ParseResponse_MarkAsUninstalled();
                        break;
                    default:
                        // Interface names not listed here throw, and the exception receives the
                        // unrecognised name.
                        throw new UnknownInterfaceException(_InterfaceType);
                }

                // A parser signals a missing or incomplete reply by leaving Result null.
                if (Result == null)
                {
                    throw new InvalidResponseException(_InterfaceType);
                }
            }
            finally
            {
                EndResponse();
            } 
        }

        #region Responses

        /// <summary>
        /// An empty auth-token element, as in the sample, reads as an empty string rather than
        /// null. ParseResponse therefore accepts it, and Register stores an empty token.
        /// </summary>
        private void ParseResponse_Registration()
        {
            // <?xml version="1.0" encoding="UTF-8"?>
            // <root app="market2+">
            //  <result_head result="false" code="1" text="User already registered">
            //      <auth-token></auth-token>
            //  </result_head>
            // </root>
            if (_XMLReader.ReadToFollowing("auth-token"))
            {
                Result = _XMLReader.ReadString();
            }           
        }

        /// <summary>
        /// ReadToFollowing only searches forward, so the fields must appear in this order. If one
        /// is missing, the reader runs to the end of the document and every field after it stays an
        /// empty string. Result is set only when both token and nickname are non-empty; otherwise
        /// ParseResponse throws InvalidResponseException.
        /// </summary>
        private void ParseResponse_Login()
        {
            // <?xml version="1.0" encoding="UTF-8"?>
            // <!-- m2p api login -->
            // <root app="market2+">
            //  <result_head result="true" code="0" text="Authentication successful">
            //      <auth-token>...</auth-token>
            //      <nickname>...</nickname>
            //      <count_updated>5</count_updated>
            //      <market_current_version>5</market_current_version>
            //      <market_download_link>...</market_download_link>
            //  </result_head>
            // </root>

            string authToken = string.Empty;
            string nickname = string.Empty;
            string count_updated = string.Empty;
            string market_version = string.Empty;
            string market_url = string.Empty;

            if (_XMLReader.ReadToFollowing("auth-token"))
            {
                authToken = _XMLReader.ReadString();
            }
            if (_XMLReader.ReadToFollowing("nickname"))
            {
                nickname = _XMLReader.ReadString();
            }
            if (_XMLReader.ReadToFollowing("count_updated"))
            {
                count_updated = _XMLReader.ReadString();
            }
            if (_XMLReader.ReadToFollowing("market_current_version"))
            {
                market_version = _XMLReader.ReadString();
            }
            if (_XMLReader.ReadToFollowing("market_download_link"))
            {
                market_url = _XMLReader.ReadString();
            }
            if (!string.IsNullOrEmpty(authToken) && !string.IsNullOrEmpty(nickname))
            {
                // User.Login reads this array by position, so the order here is its contract.
                Result = new string[] { 
                    authToken, 
                    nickname,
                    count_updated,
                    market_version,
                    market_url
                };
            }
        }

        /// <summary>
        /// The replies to logout, edit, lost-password, post-review, install and uninstall are not
        /// read; true only passes the null check in ParseResponse.
        /// </summary>
        private void ParseResponse_Logout()
        {
            Result = true;
        }

        private void ParseResponse_EditUser()
        {
            Result = true;
        }

        private void ParseResponse_LostPassword()
        {
            Result = true;
        }

        /// <summary>
        /// The helper yields an empty array when there is no category_list, so this reply is never
        /// rejected as null.
        /// </summary>
        private void ParseResponse_Categories()
        {
            CategoryInfoData[] appList;
            ProcessCategoryInfoDataArray(out appList);
            Result = appList;
        }

        /// <summary>
        /// Result is null only when the parent element is missing. If the parent is present but has
        /// no result_list, Items is an empty array. The counters are kept as strings.
        /// </summary>
        private void ParseResponse_ApplicationList(string ParentNode)
        {
            ApplicationsListData appList = null;
            // Example
            // <search>
            //  <num_rows>cuantos fueron encontrados</num_rows>
            //  <pages>cuantas paginas total</pages>
            //  <page>pagina actual del resultado</page>
            //  <on_page>cuantos mostros en esta pagina</on_page>
            //  <result_list>
            //      <result>
            //          <software_id>id</software_id>
            //          <software_name>nombre</software_name>
            //          <unique_name>nombre_unico</unique_name>
            //          <summary>resumen</summary>
            //          <update_date>cuadno fue ultimna vez actualizado</update_date>
            //          <downloads>cuanta gente lo bajo</downloads>
            //          <rating>qualidad</rating>
            //          <total_votes>cuantas personas votaron</total_votes>
            //          <favs>cuantos me gustan</favs>
            //          <featured>0=normal 1=destacado</featured>
            //          <market>0=normales 1=solo para markets</market>
            //          <image>imagen chica</image>
            //          <mirror_link>mirror</mirror_link>
            //          <version>version</version>
            //          <installed>instalado?</installed>
            //          <installed_version>que version esta instalada?</installed_version>
            //      </result> 
            //  </result_list>
            // </search>
            if (_XMLReader.ReadToFollowing(ParentNode))
            {
                // Created as soon as the parent element is found, so Result is non-null even if no
                // counters or items follow.
                appList = new ApplicationsListData();
                if (_XMLReader.ReadToFollowing("num_rows"))
                {
                    appList.TotalItems = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("pages"))
                {
                    appList.Pages = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("page"))
                {
                    appList.Page = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("on_page"))
                {
                    appList.ItemsOnPage = _XMLReader.ReadString();
                }

                // Passed by out, so Items must be a field of ApplicationsListData rather than a
                // property.
                ProcessApplicationInfoDataArray(out appList.Items);
            }
            Result = appList;
        }

        /// <summary>
        /// Reads the detail fields in the listed order with forward-only searches. It then reads
        /// the nested review block with the same steps as ParseResponse_AppReviews. A missing
        /// &lt;software_details&gt; leaves Result null.
        /// </summary>
        private void ParseResponse_AppDetails()
        {
            ApplicationDetailsData appDetails = null;
            // Example
            // <info>
            //    <software_details>
            //      <software_id>id</software_id>
            //      <unique_name>nombre unico</unique_name>
            //      <title>nombre</title>
            //      <tags>categorias</tags>
            //      <summary>resumen</summary>
            //      <update_date>actualizado</update_date>
            //      <downloads>100?</downloads>
            //      <rating>calidad</rating>
            //      <total_votes>100?</total_votes>
            //      <favs>favs</favs>
            //      <featured>0 normal 1 destacado</featured>
            //      <market>0 normal 1 solo para markets</market>
            //      <image>chica</image>
            //      <img1>img1</img1>
            //      <img2>img2</img2>
            //      <img3>img3</img3>
            //      <mirror_link>mirror</mirror_link>
            //      <version>version</version>
            //      <installed>estado de instalado</installed>
            //      <installed_version>version instalada</installed_version>
            //      <dev_name>que empresa lo hizo</dev_name>
            //      <dev_website>web</dev_website>
            //      <dev_support_email>mail</dev_support_email>
            //      <dev_donate_code>donate</dev_donate_code>
            //      <description>descripcion</description>
            //      <requirements>os y plataformas</requirements>
            //      <reviews>
            //          <page>1</page>
            //          <pages>10</pages>
            //          <on_page>20</on_page>
            //          <count>191</count>
            //          <result_list>
            //              <result>
            //                  <rid>235343</rid>
            //                  <fmod>599bc30c3a037b0fd05cdc418e1c8822</fmod>
            //                  <rdate>2008-12-17 14:29:02</rdate>
            //                  <name>...</name>
            //                  <mail>...</mail>
            //                  <post>iejiAAAsssssssssssss</post>
            //              </result>
            //          </result_list>
            //      </reviews>
            //  </software_details>
            // </info>
            if (_XMLReader.ReadToFollowing("software_details"))
            {
                appDetails = new ApplicationDetailsData();
                if (_XMLReader.ReadToFollowing("software_id"))
                {
                    appDetails.Id = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("unique_name"))
                {
                    appDetails.UniqueName = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("title"))
                {
                    appDetails.Title = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("tags"))
                {
                    appDetails.Tags = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("summary"))
                {
                    appDetails.Summary = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("update_date"))
                {
                    appDetails.LastUpdate = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("downloads"))
                {
                    appDetails.Downloads = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("rating"))
                {
                    appDetails.Rating = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("total_votes"))
                {
                    appDetails.TotalVotes = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("favs"))
                {
                    appDetails.Favorites = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("featured"))
                {
                    appDetails.Featured = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("market"))
                {
                    appDetails.Market = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("image"))
                {
                    appDetails.ImageThumbnail = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("img1"))
                {
                    appDetails.ImageScreenshot1 = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("img2"))
                {
                    appDetails.ImageScreenshot2 = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("img3"))
                {
                    appDetails.ImageScreenshot3 = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("mirror_link"))
                {
                    appDetails.MirrorLink = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("version"))
                {
                    appDetails.Version = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("installed"))
                {
                    appDetails.Installed = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("installed_version"))
                {
                    appDetails.InstalledVersion = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("dev_name"))
                {
                    appDetails.DevName = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("dev_website"))
                {
                    appDetails.DevWebsite = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("dev_support_email"))
                {
                    appDetails.DevSupportEmail = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("dev_donate_code"))
                {
                    appDetails.DevDonateCode = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("description"))
                {
                    // Removes any literal CDATA markers left in the text.
                    appDetails.Description = _XMLReader.ReadString().Replace("<![CDATA[", "").Replace("]]>", "");
                }
                if (_XMLReader.ReadToFollowing("requirements"))
                {
                    appDetails.Requirements = _XMLReader.ReadString();
                }
                // Reviews stays null when the reply has no <reviews> element after the detail
                // fields.
                if (_XMLReader.ReadToFollowing("reviews"))
                {
                    appDetails.Reviews = new ReviewsListData();
                    if (_XMLReader.ReadToFollowing("page"))
                    {
                        appDetails.Reviews.Page = _XMLReader.ReadString();
                    }
                    if (_XMLReader.ReadToFollowing("pages"))
                    {
                        appDetails.Reviews.Pages = _XMLReader.ReadString();
                    }
                    if (_XMLReader.ReadToFollowing("on_page"))
                    {
                        appDetails.Reviews.ItemsOnPage = _XMLReader.ReadString();
                    }
                    if (_XMLReader.ReadToFollowing("count"))
                    {
                        appDetails.Reviews.TotalItems = _XMLReader.ReadString();
                    }

                    ProcessReviewInfoDataArray(out appDetails.Reviews.Items);
                }
            }
            Result = appDetails;
        }

        /// <summary>
        /// Parses the same counters and items as the review block inside a details reply, but
        /// starting from a top-level &lt;reviews&gt;.
        /// </summary>
        private void ParseResponse_AppReviews()
        {
            ReviewsListData reviews = null;
            // Example
            // <reviews>
            //    <page>1</page>
            //    <pages>10</pages>
            //    <on_page>20</on_page>
            //    <count>191</count>
            //    <result_list>
            //       <result>
            //           <rid>235343</rid>
            //           <fmod>599bc30c3a037b0fd05cdc418e1c8822</fmod>
            //           <rdate>2008-12-17 14:29:02</rdate>
            //           <name>...</name>
            //           <mail>...</mail>
            //           <post>iejiAAAsssssssssssss</post>
            //       </result>
            //    </result_list>
            //  </reviews>
            if (_XMLReader.ReadToFollowing("reviews"))
            {
                reviews = new ReviewsListData();
                if (_XMLReader.ReadToFollowing("page"))
                {
                    reviews.Page = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("pages"))
                {
                    reviews.Pages = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("on_page"))
                {
                    reviews.ItemsOnPage = _XMLReader.ReadString();
                }
                if (_XMLReader.ReadToFollowing("count"))
                {
                    reviews.TotalItems = _XMLReader.ReadString();
                }

                ProcessReviewInfoDataArray(out reviews.Items);
            }
            Result = reviews;
        }

        private void ParseResponse_PostReview()
        {
            Result = true;
        }

        private void ParseResponse_MarkAsInstalled()
        {
            Result = true;
        }

        private void ParseResponse_MarkAsUninstalled()
        {
            Result = true;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Returns false when no further &lt;result&gt; exists, which ends the caller's loop. Each
        /// field search can run past the current item, so a field missing from one item is taken
        /// from a later item or left unset.
        /// </summary>
        private bool ProcessApplicationInfoData(out ApplicationInfoData Result)
        {
            Result = null;
            if (!_XMLReader.ReadToFollowing("result"))
            {
                return false;
            }
            // Once a <result> is found, the item counts as read even if none of its fields are
            // found.
            Result = new ApplicationInfoData();

            if (_XMLReader.ReadToFollowing("software_id"))
            {
                Result.Id = _XMLReader.ReadString();
            }
            if (_XMLReader.ReadToFollowing("unique_name"))
            {
                Result.UniqueName = _XMLReader.ReadString();
            }
            if (_XMLReader.ReadToFollowing("title"))
            {
                Result.Title = _XMLReader.ReadString();
            }
            if (_XMLReader.ReadToFollowing("tags"))
            {
                Result.Tags = _XMLReader.ReadString();
            }
            if (_XMLReader.ReadToFollowing("summary"))
            {
                Result.Summary = _XMLReader.ReadString();
            }
            if (_XMLReader.ReadToFollowing("update_date"))
            {
                Result.LastUpdate = _XMLReader.ReadString();
            }
            if (_XMLReader.ReadToFollowing("downloads"))
            {
                Result.Downloads = _XMLReader.ReadString();
            }
            if (_XMLReader.ReadToFollowing("rating"))
            {
                Result.Rating = _XMLReader.ReadString();
            }
            if (_XMLReader.ReadToFollowing("total_votes"))
            {
                Result.TotalVotes = _XMLReader.ReadString();
            }
            if (_XMLReader.ReadToFollowing("favs"))
            {
                Result.Favorites = _XMLReader.ReadString();
            }
            if (_XMLReader.ReadToFollowing("featured"))
            {
                Result.Featured = _XMLReader.ReadString();
            }
            if (_XMLReader.ReadToFollowing("market"))
            {
                Result.Market = _XMLReader.ReadString();
            }
            if (_XMLReader.ReadToFollowing("image"))
            {
                Result.ImageThumbnail = _XMLReader.ReadString();
            }
            if (_XMLReader.ReadToFollowing("mirror_link"))
            {
                Result.MirrorLink = _XMLReader.ReadString();
            }
            if (_XMLReader.ReadToFollowing("version"))
            {
                Result.Version = _XMLReader.ReadString();
            }
            if (_XMLReader.ReadToFollowing("installed"))
            {
                Result.Installed = _XMLReader.ReadString();
            }
            if (_XMLReader.ReadToFollowing("installed_version"))
            {
                Result.InstalledVersion = _XMLReader.ReadString();
            }


            return true;
        }
                   
        /// <summary>
        /// Starts from an empty array so callers never get null.
        /// </summary>
        private void ProcessApplicationInfoDataArray(out ApplicationInfoData[] Items)
        {
            Items = new ApplicationInfoData[0];
            if (_XMLReader.ReadToFollowing("result_list"))
            {
                ApplicationInfoData result;
                List<ApplicationInfoData> results = new List<ApplicationInfoData>();

                while (ProcessApplicationInfoData(out result))
                {
                    results.Add(result);
                }
                // For example, a list of three <result> elements gives three items, and the fourth
                // ProcessApplicationInfoData call returns false.
                Items = results.ToArray();
            }
        }

        /// <summary>
        /// Each item's fields are searched in the order rid, fmod, rdate, name, post, mail,
        /// user_id.
        /// </summary>
        private void ProcessReviewInfoDataArray(out ReviewDetailsData[] Items)
        {
            Items = new ReviewDetailsData[0];
            if (_XMLReader.ReadToFollowing("result_list"))
            {
                List<ReviewDetailsData> results = new List<ReviewDetailsData>();

                // The loop ends when no <result> element remains anywhere after the reader's
                // position, not only inside this list.
                while (_XMLReader.ReadToFollowing("result"))
                {
                    ReviewDetailsData result = new ReviewDetailsData();
                    if (_XMLReader.ReadToFollowing("rid"))
                    {
                        result.Id = _XMLReader.ReadString();
                    }
                    if (_XMLReader.ReadToFollowing("fmod"))
                    {
                        result.SoftwareUniqueName = _XMLReader.ReadString();
                    }
                    if (_XMLReader.ReadToFollowing("rdate"))
                    {
                        result.Date = _XMLReader.ReadString();
                    }
                    if (_XMLReader.ReadToFollowing("name"))
                    {
                        result.Name = _XMLReader.ReadString();
                    }
                    if (_XMLReader.ReadToFollowing("post"))
                    {
                        result.Post = _XMLReader.ReadString();
                    }
                    if (_XMLReader.ReadToFollowing("mail"))
                    {
                        result.Email = _XMLReader.ReadString();
                    }
                    if (_XMLReader.ReadToFollowing("user_id"))
                    {
                        result.UserId = _XMLReader.ReadString();
                    }
                    // Each found <result> adds one item, even if none of its fields were found.
                    results.Add(result);                    
                }
                Items = results.ToArray();
            }
        }

        /// <summary>
        /// Reads name and then tags for each &lt;category&gt; after category_list, and yields an
        /// empty array when the list is absent.
        /// </summary>
        private void ProcessCategoryInfoDataArray(out CategoryInfoData[] Items)
        {
            Items = new CategoryInfoData[0];
            if (_XMLReader.ReadToFollowing("category_list"))
            {
                List<CategoryInfoData> results = new List<CategoryInfoData>();

                while (_XMLReader.ReadToFollowing("category"))
                {
                    CategoryInfoData result = new CategoryInfoData();
                    if (_XMLReader.ReadToFollowing("name"))
                    {
                        result.Name = _XMLReader.ReadString();
                    }
                    if (_XMLReader.ReadToFollowing("tags"))
                    {
                        result.Tags = _XMLReader.ReadString();
                    }
                    results.Add(result);
                }
                Items = results.ToArray();
            }
        }

        #endregion

        /// <summary>
        /// A text request: it shows the wait cursor and parses the reply into Result.
        /// </summary>
        public void Send(string Url)
        {
            Send(Url, false);
        }

        /// <summary>
        /// The wait cursor is set only for text requests, so binary downloads such as ad images
        /// leave the cursor unchanged.
        /// </summary>
        public void Send(string Url, bool BinaryResponse)
        {
            try
            {
                if (!BinaryResponse)
                {
                    Cursor.Current = Cursors.WaitCursor;
                }

                // Flattens the shared maps into "key:value" header lines and "key=value" parameter
                // strings for SendRequestEx, in dictionary enumeration order.
                string[] requestHeaders = new string[Headers.Count];
                string[] requestParameters = new string[Parameters.Count];
                
                int headerIndex = 0;
                int paramIndex = 0;
                foreach (string key in Headers.Keys)
                {
                    requestHeaders[headerIndex] = key + ":" + Headers[key];
                    headerIndex++;
                }
                foreach (string key in Parameters.Keys)
                {
                    requestParameters[paramIndex] = key + "=" + Parameters[key];
                    paramIndex++;
                }
                
                SendRequestEx(Url, Method, requestHeaders, requestParameters, BinaryResponse);

                // Only text replies pass through ParseResponse and its null check; binary replies
                // expose the raw bytes unchecked.
                if (!BinaryResponse)
                {
                    ParseResponse();
                }
                else
                {
                    // Result keeps the byte array even after the finally below clears
                    // _ResponseBytes.
                    Result = _ResponseBytes;
                }                
            }
            catch (InvalidAuthorizationException)
            {
                // Logging in again sends requests of its own, which clear the parameters and method.
                Dictionary<string, string> parameters = new Dictionary<string, string>(Parameters);
                RequestMethod method = Method;
                // This runs before this call's finally. The restored parameters are therefore
                // consumed by the nested Send, whose own finally clears them. When Relogin returns
                // false, the exception ends here and Send returns without resending.
                if (Session.Current.User.Relogin())
                {
                    foreach (KeyValuePair<string, string> parameter in parameters)
                        Parameters[parameter.Key] = parameter.Value;
                    // Replaces the token saved with the parameters by the one the relogin just
                    // obtained.
                    Parameters["auth-token"] = Session.Current.AuthorizationToken;
                    Method = method;
                    // If the resent request is rejected again, this same handler runs another
                    // relogin inside the nested call.
                    Send(Url, BinaryResponse);
                }
            }
            catch (InvalidRequestException)
            {
                // Both handlers rethrow unchanged; the finally below still resets the shared
                // request state.
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The next caller of the shared instance starts from empty headers and parameters
                // and GET, whether this request succeeded, threw or was resent.
                EndResponse();
                Headers.Clear();
                Parameters.Clear();
                _ResponseBytes = null;
                Method = RequestMethod.GET;
                if (!BinaryResponse)
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }
    }
}

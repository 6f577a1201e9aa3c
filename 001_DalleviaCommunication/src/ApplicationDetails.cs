/*
 * Loads and holds one application's detail record from the web service, plus ReviewDetails, the
 * parsed form of one review. Sync checks the auth token and the unique name, then calls Get,
 * retrying once after a WebException. Get sends the request and hands the ApplicationDetailsData
 * reply to ParseData, which converts the string fields and replaces the embedded review list.
 * Setting Installed reports the change to the server through Mark and desyncs the session's MyApps
 * list. Desync also desyncs the reviews.
 */
using System;

using Dallevia.IO;
using Dallevia.Communication.Data;

namespace Dallevia.Communication
{
    /// <summary>
    /// Read-only parsed form of one review. Numbers and dates are converted from the string fields
    /// by RemoteObject's helpers.
    /// </summary>
    public class ReviewDetails
    {

        #region Properties

        private int _Id;
        public int Id
        {
            get { return _Id; }
        }

        private string _SoftwareUniqueName;
        public string SoftwareUniqueName
        {
            get { return _SoftwareUniqueName; }
        }

        private DateTime _Date;
        public DateTime Date
        {
            get { return _Date; }
        }

        private string _Name;
        public string Name
        {
            get { return _Name; }
        }

        private string _Post;
        public string Post
        {
            get { return _Post; }
        }

        private string _Email;
        public string Email
        {
            get { return _Email; }
        }

        private int _UserId;
        public int UserId
        {
            get { return _UserId; }
        }

        #endregion

        public ReviewDetails(ReviewDetailsData Data)
        {
            _Id = RemoteObject.StringToInt(Data.Id);
            _SoftwareUniqueName = Data.SoftwareUniqueName;
            _Date = RemoteObject.StringToDateTime(Data.Date);
            _Name = Data.Name;
            // Backslash-escaped apostrophes from the server are unescaped, e.g. "it\'s" becomes
            // "it's". Post must be non-null, since Replace is called on it.
            _Post = Data.Post.Replace("\\'", "'");
            _Email = Data.Email;
            _UserId = RemoteObject.StringToInt(Data.UserId);
        
        }

    }

    public class ApplicationDetails : RemoteObject
    {

        #region Private stuff


        #endregion

        #region Properties

        private int _Id;
        public int Id
        {
            get { return _Id; }
        }

        private string _Tags;
        public string Tags
        {
            get { return _Tags; }
        }

        private string _Summary;
        public string Summary
        {
            get { return _Summary; }
        }

        private string _UniqueName;
        public string UniqueName
        {
            get { return _UniqueName; }
        }

        private string _Title;
        public string Title
        {
            get { return _Title; }
        }

        private string _Description;
        public string Description
        {
            get { return _Description; }
        }

        private int _TotalVotes;
        public int TotalVotes
        {
            get { return _TotalVotes; }
        }

        private float _Rating;
        public float Rating
        {
            get { return _Rating; }
        }

        private DateTime _LastUpdate;
        public DateTime LastUpdate
        {
            get { return _LastUpdate; }
        }

        private int _Downloads;
        public int Downloads
        {
            get { return _Downloads; }
        }

        private int _Favorites;
        public int Favorites
        {
            get { return _Favorites; }
        }

        private bool _Featured;
        public bool Featured
        {
            get { return _Featured; }
        }

        private bool _Market;
        public bool Market
        {
            get { return _Market; }
        }

        private string _ImageThumbnail;
        public string ImageThumbnail
        {
            get { return _ImageThumbnail; }
        }

        private string _ImageScreenshot1;
        public string ImageScreenshot1
        {
            get { return _ImageScreenshot1; }
        }

        private string _ImageScreenshot2;
        public string ImageScreenshot2
        {
            get { return _ImageScreenshot2; }
        }

        private string _ImageScreenshot3;
        public string ImageScreenshot3
        {
            get { return _ImageScreenshot3; }
        }

        /// <summary>
        /// DownloadLink exposes the mirror link taken from the reply.
        /// </summary>
        private string _MirrorLink;
        public string DownloadLink
        {
            get { return _MirrorLink; }
        }

        private string _Version;
        public string Version
        {
            get { return _Version; }
        }

        private bool _Installed;
        public bool Installed
        {
            get { return _Installed; }
            // The field is set before Mark is called, because Mark picks the install or uninstall
            // endpoint from Installed. InstalledVersion follows the current Version on install and
            // becomes null on uninstall.
            set
            {
                this._Installed = value;
                this._InstalledVersion = value ? this._Version : null;
                this.Mark(this._Installed);
                // The session's installed-apps list is marked out of sync after the change is
                // reported.
                Session.Current.MyApps.Desync();
            }
        }

        private string _InstalledVersion;
        public string InstalledVersion
        {
            get { return _InstalledVersion; }
        }

        #region Developer data
        private string _DevWebsite;
        public string DevWebsite { get { return _DevWebsite; } }

        private string _DevSupportEmail;
        public string DevSupportEmail { get { return _DevSupportEmail; } }

        private string _DevDonateCode;
        public string DevDonateCode { get { return _DevDonateCode; } }

        private string _DevName;
        public string DevName { get { return _DevName; } }

        private string _Requirements;
        public string Requirements { get { return _Requirements; } }

        private ApplicationReviews _Reviews;
        public ApplicationReviews Reviews
        {
            get { return _Reviews; }
        }

        /// <summary>
        /// All three developer strings must be non-null, since their lengths are summed. Any one
        /// that is non-empty makes this true.
        /// </summary>
        public bool IsDevInfo { get { return DevName.Length + DevWebsite.Length + DevSupportEmail.Length > 0; } }

        /// <summary>
        /// Compares the two versions as converted by StringToFloat, not as text.
        /// </summary>
        public bool IsLatestVersion { get { return StringToFloat(Version) == StringToFloat(InstalledVersion); } }

        #endregion


        #endregion

        #region Constructor
        
        /// <summary>
        /// Only the name is set here. All other fields keep their defaults until Sync, and the
        /// review list starts empty for that name.
        /// </summary>
        public ApplicationDetails(string UniqueName)
        {
            _UniqueName = UniqueName;
            _Reviews = new ApplicationReviews(UniqueName);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Parameters are added to the shared request before Send. The reply is expected to be
        /// ApplicationDetailsData; any other result reaches ParseData as null.
        /// </summary>
        private void Get()
        {

            WebService.Request.Parameters.Add("auth-token", Session.Current.AuthorizationToken);
            WebService.Request.Parameters.Add("unique_name", UniqueName);
            WebService.Request.Send(Constants.RequestURLs.ApplicationDetails);

            ParseData(WebService.Request.Result as ApplicationDetailsData);
        }

        /// <summary>
        /// Both the auth token and the unique name must be present before any request is made.
        /// </summary>
        public override void Sync()
        {
            if(string.IsNullOrEmpty(Session.Current.AuthorizationToken))
            {
                throw new System.ArgumentNullException("auth-token");
            }
            if(string.IsNullOrEmpty(UniqueName))
            {
                throw new System.ArgumentNullException("unique_name");
            }

            try
            {
                this.Get();
            }
            catch(System.Net.WebException)
            {
                this.Get();
            }
            base.Sync();
        }

        public override void Desync()
        {
            // Reviews are desynced together with the details.
            _Reviews.Desync();
            base.Desync();
        }

        /// <summary>
        /// The record counts as complete only when the id is positive, the update date is set and
        /// every listed text field is non-empty. Counts, rating, images and developer fields are
        /// not checked.
        /// </summary>
        public override bool IsConsistent
        {
            get
            {
                return
                    (
                        Id > 0
                        &&
                        !string.IsNullOrEmpty(Tags)
                        &&
                        !string.IsNullOrEmpty(Summary)
                        &&
                        DateTime.MinValue != LastUpdate
                        &&
                        !string.IsNullOrEmpty(DownloadLink)
                        &&
                        !string.IsNullOrEmpty(Version)
                        &&
                        !string.IsNullOrEmpty(UniqueName)
                        &&
                        !string.IsNullOrEmpty(Title)
                        &&
                        !string.IsNullOrEmpty(Description)
                    );
            }
        }
        #endregion

        #region Hidden

        /// <summary>
        /// Sends a POST with the token and name. The endpoint is chosen from the current Installed
        /// value.
        /// </summary>
        public void Mark(bool AsInstalled)
        {
            if(string.IsNullOrEmpty(Session.Current.AuthorizationToken))
            {
                throw new System.ArgumentNullException("auth-token");
            }
            if(string.IsNullOrEmpty(UniqueName))
            {
                throw new System.ArgumentNullException("unique_name");
            }

            WebService.Request.Method = RequestMethod.POST;
            WebService.Request.Parameters.Add("auth-token", Session.Current.AuthorizationToken);
            WebService.Request.Parameters.Add("unique_name", UniqueName);
            WebService.Request.Send((Installed ? Constants.RequestURLs.MarkAsInstalled : Constants.RequestURLs.MarkAsUninstalled));
            
        }

        /// <summary>
        /// Overwrites every field from the reply, including UniqueName. Flag strings count as true
        /// only when StringToInt gives 1.
        /// </summary>
        private void ParseData(ApplicationDetailsData Data)
        {
            this._Id = StringToInt(Data.Id);
            this._Tags = Data.Tags;
            this._Summary = Data.Summary;
            this._UniqueName = Data.UniqueName;
            this._Title = Data.Title;
            this._Description = Data.Description;
            this._TotalVotes = StringToInt(Data.TotalVotes);
            this._Rating = StringToFloat(Data.Rating);
            this._LastUpdate = StringToDateTime(Data.LastUpdate);
            this._Downloads = StringToInt(Data.Downloads);
            this._Favorites = StringToInt(Data.Favorites);
            this._Featured = StringToInt(Data.Featured) == 1;
            this._Market = StringToInt(Data.Market) == 1;
            this._ImageThumbnail = Data.ImageThumbnail;
            this._ImageScreenshot1 = Data.ImageScreenshot1;
            this._ImageScreenshot2 = Data.ImageScreenshot2;
            this._ImageScreenshot3 = Data.ImageScreenshot3;
            this._MirrorLink = Data.MirrorLink;
            this._Version = Data.Version;
            this._InstalledVersion = Data.InstalledVersion;
            this._Installed = StringToInt(Data.Installed) == 1;

            this._DevWebsite = Data.DevWebsite;
            this._DevSupportEmail = Data.DevSupportEmail;
            this._DevDonateCode = Data.DevDonateCode;
            this._DevName = Data.DevName;

            this._Requirements = Data.Requirements;

            // The review list is replaced by one built from the reviews embedded in this reply.
            this._Reviews = new ApplicationReviews(Data.UniqueName, Data.Reviews);
        }

        #endregion
        
    }

}

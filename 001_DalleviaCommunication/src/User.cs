/*
 * Holds the current session's account and handles registration, login, logout, password recovery
 * and profile edits against the server. Each request goes through the shared WebService.Request
 * instance: a method sets the method and parameters, calls Send, and reads Result, and Send then
 * resets the shared request. The static Register and Login write into Session.Current and
 * Session.Current.User, not into the instance they may be called from.
 */
using System;
using System.Net;

namespace Dallevia.Communication
{
    public class User : RemoteObject
    {
        private string _Email = string.Empty;
        
        private string _Password = string.Empty;
        
        private string _Nickname = string.Empty;

        internal User() 
        {
        }

        /// <summary>
        /// Tries the login a second time after a WebException; a second failure propagates, and
        /// base.Sync is then not reached.
        /// </summary>
        public override void Sync()
        {
            try
            {
                Login(Email, Password);
            }
            catch (WebException)
            {
                Login(Email, Password);
            }
            base.Sync();
        }

        public override void Desync()
        {
            base.Desync();
        }

        public override bool IsConsistent
        {
            get { return Email.Length > 0 && Password.Length > 0; }
        }

        #region Properties

        public bool IsLogged
        {
            get { return Session.Current.IsValid; }
        }

        public string Email
        {
            get { return _Email; }
            internal set { _Email = value; }
        }

        public string Password
        {
            get { return _Password; }
            internal set { _Password = value; }
        }

        public string Nickname
        {
            get { return _Nickname; }
            internal set { _Nickname = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns false without sending any request when either credential is empty. It also
        /// returns false when logout or login throws, and the exception is swallowed.
        /// </summary>
        public bool Relogin()
        {
            try
            {
                if (Email.Length > 0 && Password.Length > 0)
                {
                    Relogin(Email, Password);
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Logging out desyncs the session before the new login replaces its token and user fields.
        /// </summary>
        public void Relogin(string Email, string Password)
        {
            Logout();
            Login(Email, Password);
        }
        
        /// <summary>
        /// The logout request goes out only while the session is valid, with the token sent as a
        /// header; the session is desynced in either case.
        /// </summary>
        public void Logout()
        {
            if (Session.Current.IsValid)
            {
                WebService.Request.Method = RequestMethod.POST;
                WebService.Request.Headers.Add("auth-token", Session.Current.AuthorizationToken);               
                WebService.Request.Send(Constants.RequestURLs.Logout);
            }

            Session.Current.Desync();       
        }

        /// <summary>
        /// The arguments are checked before the shared request is touched, so an invalid call
        /// leaves it unchanged. The token is read from Result as a string, and the new account
        /// starts with zero pending updates.
        /// </summary>
        public static void Register(string Email, string Password, string Nickname)
        {
            if (string.IsNullOrEmpty(Email))
            {
                throw new ArgumentNullException("email");
            }
            if (string.IsNullOrEmpty(Password))
            {
                throw new ArgumentNullException("password");
            }
            if (string.IsNullOrEmpty(Nickname))
            {
                throw new ArgumentNullException("name");
            }
            
            WebService.Request.Method = RequestMethod.POST;
            WebService.Request.Parameters.Add("email", Email);
            WebService.Request.Parameters.Add("password", Password);
            WebService.Request.Parameters.Add("name", Nickname);
            WebService.Request.Parameters.Add("device_oem", Dallevia.IO.Device.OemInfo);
            WebService.Request.Send(Constants.RequestURLs.Registration);

            Session.Current.AuthorizationToken = WebService.Request.Result as string;
            Session.Current.User.Email = Email;
            Session.Current.User.Nickname = Nickname;
            Session.Current.User.Password = Password;
            Session.Current.NewUpdates = 0;
            Session.Current.User.LastSync = DateTime.Now;
        }

        /// <summary>
        /// Indexes the array that the login reply parser builds, in its order: token, nickname,
        /// update count, current version, download link.
        /// </summary>
        public static void Login(string Email, string Password)
        {
            if (string.IsNullOrEmpty(Email))
            {
                throw new ArgumentNullException("email");
            }
            if (string.IsNullOrEmpty(Password))
            {
                throw new ArgumentNullException("password");
            }
            
            WebService.Request.Method = RequestMethod.POST;
            WebService.Request.Parameters.Add("email", Email);
            WebService.Request.Parameters.Add("password", Password);
            WebService.Request.Send(Constants.RequestURLs.Login);

            string[] loginData = WebService.Request.Result as string[];
            Session.Current.AuthorizationToken = loginData[0];
            Session.Current.User.Email = Email;
            Session.Current.User.Nickname = loginData[1]; //nickname
            Session.Current.User.Password = Password;

            Session.Current.NewUpdates = StringToInt(loginData[2]); //count_updated
            // A value that Version cannot parse throws here, after the token, email, nickname,
            // password and update count have already been stored.
            Session.Current.LatestVersion = new Version(loginData[3]); //market_current_version
            Session.Current.LatestVersion = new Version(loginData[3]); //market_current_version
            Session.Current.LatestVersionLink = loginData[4];          //market_download_link

            Session.Current.User.LastSync = DateTime.Now;
        }

        /// <summary>
        /// Only sends the address; the reply sets no state here.
        /// </summary>
        public static void RetrieveLostPassword(string Email)
        {
            if (string.IsNullOrEmpty(Email))
            {
                throw new ArgumentNullException("email");
            }
            
            WebService.Request.Method = RequestMethod.POST;
            WebService.Request.Parameters.Add("email", Email);
            WebService.Request.Send(Constants.RequestURLs.LostPassword);
        }

        /// <summary>
        /// Sends the current password as old_password. The local fields change only after Send
        /// returns without throwing.
        /// </summary>
        public void Change(string NewEmail, string NewPassword, string NewNickname)
        {
            if (string.IsNullOrEmpty(NewEmail))
            {
                throw new ArgumentNullException("email");
            }
            if (string.IsNullOrEmpty(NewPassword))
            {
                throw new ArgumentNullException("password");
            }
            if (string.IsNullOrEmpty(NewNickname))
            {
                throw new ArgumentNullException("name");
            }
            
            WebService.Request.Method = RequestMethod.POST;
            WebService.Request.Parameters.Add("auth-token", Session.Current.AuthorizationToken);
            WebService.Request.Parameters.Add("old_password", Password);
            WebService.Request.Parameters.Add("new_email", NewEmail);
            WebService.Request.Parameters.Add("new_password", NewPassword);
            WebService.Request.Parameters.Add("new_name", NewNickname);
            WebService.Request.Send(Constants.RequestURLs.EditUser);

            Email = NewEmail;
            Nickname = NewNickname;
            Password = NewPassword;
            LastSync = DateTime.Now;
        }
        #endregion
    }
}

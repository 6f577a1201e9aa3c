// Stand-in for the Dallevia market server (and the ad networks), which cannot be had here.
// The market API at http://catalog.example/users/api/<name>/: users and tokens, categories,
// lists (filtered, ordered, searched, paged), details, reviews, installs and the icons.
// Answers are what the client's WebService parses with XmlReader.ReadToFollowing: every element
// is written, in the order the parser reads it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace MarketServer
{
    class Market
    {
        const int PageSize = 10;

        // Error codes of the client's Dallevia.ErrorCode.
        const int InvalidEmailOrPassword = 101, PasswordTooShort = 102, InvalidPassword = 106,
            InvalidEmailAddress = 107, EmailAlreadyUsed = 108, NicknameTooShort = 109,
            EmailDoesNotExist = 111, InvalidSearchQuery = 401, InvalidAuthorization = 501,
            ApplicationNotFound = 601, ReviewTextTooShort = 603, InvalidRating = 604;

        readonly Catalogue _Catalogue;
        readonly string _MarketVersion, _MarketLink;
        readonly Dictionary<string, User> _Tokens = new Dictionary<string, User>();
        readonly RandomNumberGenerator _Random = RandomNumberGenerator.Create();

        public Market(Catalogue catalogue, string marketVersion, string marketLink)
        {
            _Catalogue = catalogue;
            _MarketVersion = marketVersion;
            _MarketLink = marketLink;
        }

        public Answer Call(string name, Request r)
        {
            switch (name)
            {
                case "registration": return Registration(r);
                case "login": return Login(r);
                case "logout": return Logout(r);
                case "lostpassword": return LostPassword(r);
                case "image": return Image(r);
            }
            User user;
            string token = r["auth-token"];
            if (!_Tokens.TryGetValue(token, out user))
            {
                if (!IsAuthorizedCall(name)) return Answer.NotFound();
                return Invalid(name, InvalidAuthorization, "Invalid authorization");
            }
            switch (name)
            {
                case "edituser": return EditUser(r, user);
                case "categories": return Categories();
                case "software": return Software(r, user);
                case "my_software": return MySoftware(r, user);
                case "search": return Search(r, user);
                case "software_details": return Details(r, user);
                case "software_reviews": return Reviews(r, user);
                case "post_review": return PostReview(r, user);
                case "install": return Install(r, user, true);
                case "uninstall": return Install(r, user, false);
            }
            return Answer.NotFound();
        }

        static bool IsAuthorizedCall(string name)
        {
            return new[] { "edituser", "categories", "software", "my_software", "search", "software_details",
                "software_reviews", "post_review", "install", "uninstall" }.Contains(name);
        }

        #region Users

        Answer Registration(Request r)
        {
            string email = r["email"].Trim(), password = r["password"], nickname = r["name"].Trim();
            if (email.IndexOf('@') < 1) return Invalid("registration", InvalidEmailAddress, "Invalid email address");
            if (password.Length == 0) return Invalid("registration", PasswordTooShort, "Password too short");
            if (nickname.Length == 0) return Invalid("registration", NicknameTooShort, "Nickname too short");
            if (_Catalogue.FindUser(email) != null) return Invalid("registration", EmailAlreadyUsed, "Email already used");

            User user = new User { Id = _Catalogue.Users.Max(u => u.Id) + 1, Email = email, Password = password, Name = nickname };
            _Catalogue.Users.Add(user);
            StringBuilder x = Begin("registration");
            x.Append("<registration>");
            E(x, "auth-token", NewToken(user));
            x.Append("</registration>");
            return End(x);
        }

        Answer Login(Request r)
        {
            User user = _Catalogue.FindUser(r["email"].Trim());
            if (user == null || user.Password != r["password"])
            {
                return Invalid("login", InvalidEmailOrPassword, "Invalid email or password");
            }
            int updated = user.Installed.Count(i =>
            {
                App app = _Catalogue.FindApp(i.Key);
                return app != null && Catalogue.VersionNumber(i.Value) < Catalogue.VersionNumber(app.Version);
            });
            StringBuilder x = Begin("login");
            x.Append("<login>");
            E(x, "auth-token", NewToken(user));
            E(x, "nickname", user.Name);
            E(x, "count_updated", updated);
            E(x, "market_current_version", _MarketVersion);
            E(x, "market_download_link", _MarketLink);
            x.Append("</login>");
            return End(x);
        }

        // Always valid: the client logs out before every re-login.
        Answer Logout(Request r)
        {
            string token = (r.Headers["auth-token"] ?? r["auth-token"]).Trim();
            _Tokens.Remove(token);
            StringBuilder x = Begin("logout");
            x.Append("<logout></logout>");
            return End(x);
        }

        Answer LostPassword(Request r)
        {
            if (_Catalogue.FindUser(r["email"].Trim()) == null)
            {
                return Invalid("lostpassword", EmailDoesNotExist, "Email does not exist");
            }
            StringBuilder x = Begin("lostpassword");
            x.Append("<lostpassword></lostpassword>");
            return End(x);
        }

        Answer EditUser(Request r, User user)
        {
            string email = r["new_email"].Trim(), password = r["new_password"], nickname = r["new_name"].Trim();
            if (user.Password != r["old_password"]) return Invalid("edituser", InvalidPassword, "Invalid password");
            User other = _Catalogue.FindUser(email);
            if (other != null && other != user) return Invalid("edituser", EmailAlreadyUsed, "Email already used");
            if (email.Length > 0 && email.IndexOf('@') < 1) return Invalid("edituser", InvalidEmailAddress, "Invalid email address");
            if (email.Length > 0) user.Email = email;
            if (password.Length > 0) user.Password = password;
            if (nickname.Length > 0) user.Name = nickname;
            StringBuilder x = Begin("edituser");
            x.Append("<edituser></edituser>");
            return End(x);
        }

        string NewToken(User user)
        {
            byte[] bytes = new byte[16];
            _Random.GetBytes(bytes);
            string token = string.Concat(bytes.Select(b => b.ToString("x2")));
            _Tokens[token] = user;
            return token;
        }

        #endregion

        #region Lists

        Answer Categories()
        {
            StringBuilder x = Begin("categories");
            x.Append("<category_list>");
            foreach (Category c in _Catalogue.Categories)
            {
                x.Append("<category>");
                E(x, "name", c.Name);
                E(x, "tags", string.Join(",", c.Tags));
                x.Append("</category>");
            }
            x.Append("</category_list>");
            return End(x);
        }

        Answer Software(Request r, User user)
        {
            IEnumerable<App> apps = _Catalogue.Apps.OrderBy(a => a.Title, StringComparer.OrdinalIgnoreCase);
            if (r["filter[featured]"] == "1")
            {
                apps = apps.Where(a => a.Featured);
            }
            string tag = r["filter[tags]"].Trim();
            if (tag.Length > 0)
            {
                // A category's name stands for all of its tags.
                Category category = _Catalogue.FindCategory(tag);
                string[] tags = category != null ? category.Tags : new[] { tag };
                apps = apps.Where(a => a.TagList.Any(t => tags.Contains(t, StringComparer.OrdinalIgnoreCase)));
            }
            apps = Order(apps, r["order_by[favs]"], a => a.Favs);
            apps = Order(apps, r["order_by[update_date]"], a => a.UpdateDate);
            return AppList("software", "software", apps.ToList(), r, user);
        }

        static IEnumerable<App> Order<T>(IEnumerable<App> apps, string direction, Func<App, T> key)
        {
            switch (direction.ToLowerInvariant())
            {
                case "desc": return apps.OrderByDescending(key);
                case "asc": return apps.OrderBy(key);
                default: return apps;
            }
        }

        Answer MySoftware(Request r, User user)
        {
            List<App> apps = _Catalogue.Apps.Where(a => user.Installed.ContainsKey(a.UniqueName))
                .OrderBy(a => a.Title, StringComparer.OrdinalIgnoreCase).ToList();
            return AppList("my_software", "software", apps, r, user);
        }

        Answer Search(Request r, User user)
        {
            string s = r["search"].Trim();
            if (s.Length == 0) return Invalid("search", InvalidSearchQuery, "Invalid search query");
            Func<string, bool> has = text => text.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0;
            List<App> apps = _Catalogue.Apps.Where(a => has(a.Title) || has(a.Summary) || has(a.Tags))
                .OrderBy(a => a.Title, StringComparer.OrdinalIgnoreCase).ToList();
            return AppList("search", "search", apps, r, user);
        }

        // <wrapper><num_rows/><pages/><page/><on_page/><result_list><result>...</result></result_list></wrapper>
        Answer AppList(string name, string wrapper, List<App> apps, Request r, User user)
        {
            int page, pages;
            List<App> items = Paged(apps, r["page"], out page, out pages);
            StringBuilder x = Begin(name);
            x.Append("<").Append(wrapper).Append(">");
            E(x, "num_rows", apps.Count);
            E(x, "pages", pages);
            E(x, "page", page);
            E(x, "on_page", items.Count);
            x.Append("<result_list>");
            foreach (App app in items)
            {
                x.Append("<result>");
                AppFields(x, app, user, false);
                x.Append("</result>");
            }
            x.Append("</result_list>");
            x.Append("</").Append(wrapper).Append(">");
            return End(x);
        }

        static List<T> Paged<T>(List<T> all, string requested, out int page, out int pages)
        {
            if (!int.TryParse(requested, out page) || page < 1) page = 1;
            pages = (all.Count + PageSize - 1) / PageSize;
            return all.Skip((page - 1) * PageSize).Take(PageSize).ToList();
        }

        // The fields of a list row and, with details, of software_details, in the parser's order.
        void AppFields(StringBuilder x, App app, User user, bool details)
        {
            string installed;
            bool isInstalled = user.Installed.TryGetValue(app.UniqueName, out installed);
            E(x, "software_id", app.Id);
            E(x, "unique_name", app.UniqueName);
            E(x, "title", app.Title);
            E(x, "tags", app.Tags);
            E(x, "summary", app.Summary);
            E(x, "update_date", app.UpdateDate.ToString(Catalogue.DateFormat, CultureInfo.InvariantCulture));
            E(x, "downloads", app.Downloads);
            E(x, "rating", app.Rating.ToString("0.##", CultureInfo.InvariantCulture));
            E(x, "total_votes", app.TotalVotes);
            E(x, "favs", app.Favs);
            E(x, "featured", app.Featured ? 1 : 0);
            E(x, "market", app.Market ? 1 : 0);
            E(x, "image", "http://catalog.example/users/api/image/?unique_name=" + app.UniqueName + "&x=32&y=32");
            if (details)
            {
                for (int i = 1; i <= 3; i++)
                {
                    E(x, "img" + i, i <= app.Screenshots ? "http://catalog.example/screenshots/" + app.UniqueName + "_" + i + ".png" : "");
                }
            }
            E(x, "mirror_link", app.MirrorLink);
            E(x, "version", app.Version);
            E(x, "installed", isInstalled ? 1 : 0);
            E(x, "installed_version", isInstalled ? installed : "");
        }

        #endregion

        #region Details and reviews

        Answer Details(Request r, User user)
        {
            App app = _Catalogue.FindApp(r["unique_name"]);
            if (app == null) return Invalid("software_details", ApplicationNotFound, "Application not found");
            StringBuilder x = Begin("software_details");
            x.Append("<software_details>");
            AppFields(x, app, user, true);
            E(x, "dev_name", app.DevName);
            E(x, "dev_website", app.DevWebsite);
            E(x, "dev_support_email", app.DevSupportEmail);
            E(x, "dev_donate_code", app.DevDonateCode);
            x.Append("<description><![CDATA[").Append(app.Description.Replace("]]>", "]] >")).Append("]]></description>");
            E(x, "requirements", app.Requirements);
            ReviewList(x, app, "1");
            x.Append("</software_details>");
            return End(x);
        }

        Answer Reviews(Request r, User user)
        {
            App app = _Catalogue.FindApp(r["unique_name"]);
            if (app == null) return Invalid("software_reviews", ApplicationNotFound, "Application not found");
            StringBuilder x = Begin("software_reviews");
            ReviewList(x, app, r["page"]);
            return End(x);
        }

        // <reviews><page/><pages/><on_page/><count/><result_list><result>rid, fmod, rdate, name,
        // post, mail, user_id</result></result_list></reviews>, newest first.
        void ReviewList(StringBuilder x, App app, string requestedPage)
        {
            List<Review> all = _Catalogue.Reviews
                .Where(v => string.Equals(v.UniqueName, app.UniqueName, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(v => v.Date).ThenByDescending(v => v.Id).ToList();
            int page, pages;
            List<Review> items = Paged(all, requestedPage, out page, out pages);
            x.Append("<reviews>");
            E(x, "page", page);
            E(x, "pages", pages);
            E(x, "on_page", items.Count);
            E(x, "count", all.Count);
            x.Append("<result_list>");
            foreach (Review v in items)
            {
                x.Append("<result>");
                E(x, "rid", v.Id);
                E(x, "fmod", app.UniqueName);
                E(x, "rdate", v.Date.ToString(Catalogue.DateFormat, CultureInfo.InvariantCulture));
                E(x, "name", v.Name);
                E(x, "post", v.Post);
                E(x, "mail", v.Mail);
                E(x, "user_id", v.UserId);
                x.Append("</result>");
            }
            x.Append("</result_list></reviews>");
        }

        Answer PostReview(Request r, User user)
        {
            int rating;
            if (!int.TryParse(r["rating"], out rating) || rating < 0 || rating > 5)
            {
                return Invalid("post_review", InvalidRating, "Invalid rating");
            }
            App app = _Catalogue.FindApp(r["unique_name"]);
            if (app == null) return Invalid("post_review", ApplicationNotFound, "Application not found");
            string post = r["post"].Trim();
            if (rating == 0 && post.Length == 0) return Invalid("post_review", ReviewTextTooShort, "Review text too short");

            _Catalogue.Reviews.Add(new Review
            {
                Id = _Catalogue.Reviews.Count == 0 ? 1 : _Catalogue.Reviews.Max(v => v.Id) + 1,
                UniqueName = app.UniqueName, UserId = user.Id, Name = user.Name, Mail = user.Email,
                Rating = rating, Post = post, Date = DateTime.Now,
            });
            if (rating > 0)
            {
                app.Rating = (app.Rating * app.TotalVotes + rating) / (app.TotalVotes + 1);
                app.TotalVotes++;
            }
            StringBuilder x = Begin("post_review");
            x.Append("<post_review></post_review>");
            return End(x);
        }

        Answer Install(Request r, User user, bool install)
        {
            string name = install ? "install" : "uninstall";
            App app = _Catalogue.FindApp(r["unique_name"]);
            if (app == null) return Invalid(name, ApplicationNotFound, "Application not found");
            if (install) user.Installed[app.UniqueName] = app.Version;
            else user.Installed.Remove(app.UniqueName);
            StringBuilder x = Begin(name);
            x.Append("<").Append(name).Append("></").Append(name).Append(">");
            return End(x);
        }

        // The icon: a PNG of exactly x by y pixels (binary answer, no XML).
        Answer Image(Request r)
        {
            App app = _Catalogue.FindApp(r["unique_name"]);
            if (app == null) return Answer.NotFound();
            int w, h;
            if (!int.TryParse(r["x"], out w) || !int.TryParse(r["y"], out h) || w < 1 || h < 1 || w > 2048 || h > 2048)
            {
                return Answer.Error(400, "x and y must be sizes in pixels");
            }
            return Answer.Png(w, h, Images.Seed(app.UniqueName));
        }

        #endregion

        #region XML

        static StringBuilder Begin(string name)
        {
            StringBuilder x = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><response><interface>");
            E(x, "name", name);
            x.Append("</interface><status>valid</status>");
            return x;
        }

        static Answer End(StringBuilder x)
        {
            return Answer.Xml(x.Append("</response>").ToString());
        }

        static Answer Invalid(string name, int code, string message)
        {
            StringBuilder x = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><response><interface>");
            E(x, "name", name);
            x.Append("</interface><status>invalid</status><error>");
            E(x, "code", code);
            E(x, "message", message);
            x.Append("</error>");
            return End(x);
        }

        static void E(StringBuilder x, string element, object value)
        {
            x.Append('<').Append(element).Append('>')
             .Append(SecurityElement.Escape(Convert.ToString(value, CultureInfo.InvariantCulture)))
             .Append("</").Append(element).Append('>');
        }

        #endregion
    }
}

// Stand-in for the Dallevia market server (and the ad networks), which cannot be had here.
// The catalogue: categories, applications, users and reviews, read from catalogue.xml at start.
// Every change (users, tokens, installs, reviews, ratings) is kept in memory only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace MarketServer
{
    class Category
    {
        public string Name;
        public string[] Tags;
    }

    class App
    {
        public int Id;
        public string UniqueName, Title, Tags, Summary, Version, MirrorLink, Description, Requirements;
        public string DevName, DevWebsite, DevSupportEmail, DevDonateCode;
        public DateTime UpdateDate;
        public int Downloads, TotalVotes, Favs, Screenshots;
        public double Rating;
        public bool Featured, Market;

        public string[] TagList
        {
            get { return Tags.Split(',').Select(t => t.Trim()).Where(t => t.Length > 0).ToArray(); }
        }
    }

    class User
    {
        public int Id;
        public string Email, Password, Name;
        // unique_name -> installed version
        public Dictionary<string, string> Installed = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    class Review
    {
        public int Id, UserId, Rating;
        public string UniqueName, Name, Mail, Post;
        public DateTime Date;
    }

    class Catalogue
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        public List<Category> Categories = new List<Category>();
        public List<App> Apps = new List<App>();
        public List<User> Users = new List<User>();
        public List<Review> Reviews = new List<Review>();

        public static Catalogue Load(string path)
        {
            XElement root = XDocument.Load(path).Root;
            Catalogue c = new Catalogue();
            foreach (XElement e in root.Elements("category"))
            {
                c.Categories.Add(new Category { Name = A(e, "name"), Tags = A(e, "tags").Split(',').Select(t => t.Trim()).ToArray() });
            }
            foreach (XElement e in root.Elements("app"))
            {
                c.Apps.Add(new App
                {
                    Id = int.Parse(A(e, "id")),
                    UniqueName = A(e, "unique_name"),
                    Title = A(e, "title"),
                    Tags = A(e, "tags"),
                    UpdateDate = DateTime.ParseExact(A(e, "update_date"), DateFormat, CultureInfo.InvariantCulture),
                    Downloads = I(e, "downloads"),
                    Rating = double.Parse(A(e, "rating"), CultureInfo.InvariantCulture),
                    TotalVotes = I(e, "total_votes"),
                    Favs = I(e, "favs"),
                    Featured = A(e, "featured") == "1",
                    Market = A(e, "market") == "1",
                    Version = A(e, "version"),
                    Screenshots = I(e, "screenshots"),
                    MirrorLink = A(e, "mirror_link"),
                    DevName = A(e, "dev_name"),
                    DevWebsite = A(e, "dev_website"),
                    DevSupportEmail = A(e, "dev_support_email"),
                    DevDonateCode = A(e, "dev_donate_code"),
                    Summary = (string)e.Element("summary") ?? "",
                    Description = (string)e.Element("description") ?? "",
                    Requirements = (string)e.Element("requirements") ?? "",
                });
            }
            foreach (XElement e in root.Elements("user"))
            {
                User u = new User { Id = I(e, "id"), Email = A(e, "email"), Password = A(e, "password"), Name = A(e, "name") };
                foreach (XElement i in e.Elements("installed"))
                {
                    u.Installed[A(i, "unique_name")] = A(i, "version");
                }
                c.Users.Add(u);
            }
            foreach (XElement e in root.Elements("review"))
            {
                c.Reviews.Add(new Review
                {
                    Id = I(e, "id"),
                    UniqueName = A(e, "unique_name"),
                    Date = DateTime.ParseExact(A(e, "date"), DateFormat, CultureInfo.InvariantCulture),
                    Rating = I(e, "rating"),
                    UserId = I(e, "user_id"),
                    Name = A(e, "name"),
                    Mail = A(e, "mail"),
                    Post = e.Value,
                });
            }
            return c;
        }

        static string A(XElement e, string name)
        {
            return (string)e.Attribute(name) ?? "";
        }

        static int I(XElement e, string name)
        {
            int v;
            return int.TryParse(A(e, name), out v) ? v : 0;
        }

        public App FindApp(string uniqueName)
        {
            return Apps.FirstOrDefault(a => string.Equals(a.UniqueName, uniqueName, StringComparison.OrdinalIgnoreCase));
        }

        public User FindUser(string email)
        {
            return Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        public Category FindCategory(string name)
        {
            return Categories.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        // As the client does (RemoteObject.StringToFloat): a version is a number with '.' for decimals.
        public static double VersionNumber(string version)
        {
            double v;
            return double.TryParse(version, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0;
        }
    }
}

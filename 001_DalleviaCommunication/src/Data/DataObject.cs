/*
 * Plain string-typed records that web service replies are read into. The RemoteObject classes
 * convert their fields into numbers, dates and flags. Detail data extends application info with a
 * description, developer fields and an embedded review list. The list records carry paging counts
 * as strings next to an item array.
 */
using System;
using System.Xml.Serialization;

namespace Dallevia.Communication.Data
{
    public abstract class DataObject
    {
        /// <summary>
        /// Stamped with the local time when the object is created.
        /// </summary>
        public DateTime SyncDate = DateTime.Now;

        private const string DATE_FORMAT = "yyyy-MM-dd HH:mm";

        /// <summary>
        /// Serialize and Deserialize do nothing in this base class.
        /// </summary>
        public virtual void Serialize() { }

        public virtual void Deserialize() { }
    }

    public class ApplicationInfoData : DataObject
    {
        public string Id;
        public string UniqueName;
        public string Title;
        public string Tags;
        public string Summary;
        public string LastUpdate;
        public string Downloads;
        public string Rating;
        public string TotalVotes;
        public string Favorites;
        public string Featured;
        public string Market;
        public string ImageThumbnail;
        public string ImageScreenshot1;
        public string ImageScreenshot2;
        public string ImageScreenshot3;
        public string MirrorLink;
        public string Version;
        public string Installed;
        public string InstalledVersion;
    }

    public class ApplicationDetailsData : ApplicationInfoData
    {
        public string Description;

        public string DevWebsite;
        public string DevSupportEmail;
        public string DevDonateCode;
        public string DevName;

        public string Requirements;

        /// <summary>
        /// Reviews that come inside the details reply; ApplicationDetails builds its review list
        /// from them.
        /// </summary>
        public ReviewsListData Reviews;
    }

    public class ApplicationsListData : DataObject
    {
        public string Pages;
        public string Page;
        public string ItemsOnPage;
        public string TotalItems;

        /// <summary>
        /// The applications on the returned page; the paging fields above describe it.
        /// </summary>
        public ApplicationInfoData[] Items;
    }

    public class ReviewDetailsData : DataObject
    {
        public string Id;
        public string SoftwareUniqueName;
        public string Date;
        public string Name;
        public string Post;
        public string Email;
        public string UserId;
    }

    public class ReviewsListData : DataObject
    {
        public string Pages;
        public string Page;
        public string ItemsOnPage;
        public string TotalItems;

        public ReviewDetailsData[] Items;
    }

    /// <summary>
    /// Tags holds comma-separated subcategory names, which ChildCategory splits.
    /// </summary>
    public class CategoryInfoData : DataObject
    {
        public string Name;
        public string Tags;
    }
}

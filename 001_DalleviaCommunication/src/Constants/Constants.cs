/*
 * String constants that name the catalog web API's response nodes, function names, request
 * parameters, parameter values, endpoint URLs and response date format. Request and parsing code
 * compares against or sends these exact strings, so changing one changes the wire protocol.
 */
using System;

namespace Dallevia.Communication.Constants
{
  /// <summary>
  /// Element and attribute names expected in server responses, covering status and errors,
  /// application records, paging and lists, reviews and version checks.
  /// </summary>
  public class FunctionResultNodes
  {
    public const String Interface = "interface";
    public const String Name = "name";
    public const String Nickname = "nickname";
    /// <summary>
    /// Holds the request status, compared against the values in FunctionResultValues.
    /// </summary>
    public const String Request_status = "status";
    public const String Error = "error";
    public const String ErrorCode = "code";
    public const String ErrorMessage = "message";
    /// <summary>
    /// The same "auth-token" name is used for the response node and for the request parameter in
    /// FunctionParameters.
    /// </summary>
    public const String AuthorizationToken = "auth-token";

    /// <summary>
    /// These names match the ApplicationInfoData fields that ApplicationInfo converts, such as
    /// "favs" for Favorites and "image" for the thumbnail.
    /// </summary>
    public const String ItemsCount = "items-count";
    public const String SoftwareDetails = "software_details";
    public const String SoftwareId = "software_id";
    public const String UniqueName = "unique_name";
    public const String Title = "title";
    public const String Tags = "tags";
    public const String Summary = "summary";
    public const String LastUpdate = "update_date";
    public const String Downloads = "downloads";
    public const String Rating = "rating";
    public const String TotalVotes = "total_votes";
    public const String Favorites = "favs";
    public const String Featured = "featured";
    public const String Market = "market";
    public const String ImageThumbnail = "image";
    public const String ImageScreenshot1 = "img1";
    public const String ImageScreenshot2 = "img2";
    public const String ImageScreenshot3 = "img3";
    public const String MirrorLink = "mirror_link";
    public const String Version = "version";
    public const String Installed = "installed";
    public const String InstalledVersion = "installed_version";

    public const String DevName = "dev_name";
    public const String DevWebsite = "dev_website";
    public const String DevSupportEmail = "dev_support_email";
    public const String DevDonateCode = "dev_donate_code";
    public const String Description = "description";
    public const String Requirements = "requirements";
    public const String Reviews = "reviews";

    /// <summary>
    /// Paging and list nodes: current page, page count, items on the page and totals.
    /// </summary>
    public const String Result = "result";
    public const String Page = "page";
    public const String Pages = "pages";
    public const String OnPage = "on_page";
    public const String Count = "count";
    public const String Software = "software";
    public const String Search = "search";
    public const String NumRows = "num_rows";

    public const String ResultList = "result_list";
    public const String CategoryList = "category_list";
    public const String Category = "category";
    public const String Email = "mail";
    public const String Post = "post";
    public const String UserId = "user_id";
    public const String ReviewId = "rid";
    public const String ReviewSoftwareUniqueName = "fmod";
    public const String ReviewDate = "rdate";

    /// <summary>
    /// Fields that report how many installed applications have updates and the latest available
    /// client version with its download link.
    /// </summary>
    public const String NewUpdates = "count_updated";
    public const String LatestVersion = "market_current_version";
    public const String LatestVersionLink = "market_download_link";
  }


  /// <summary>
  /// The two accepted values of the status node.
  /// </summary>
  public class FunctionResultValues
  {
    public const String RequestStatusValid = "valid";
    public const String RequestStatusInvalid = "invalid";
  }


  /// <summary>
  /// Interface names, each matching the last path segment of its endpoint in RequestURLs. For
  /// example "install" pairs with the install URL.
  /// </summary>
  public class FunctionNames
  {
    public const String Registration = "registration";
    public const String Login = "login";
    public const String Logout = "logout";
    public const String EditUser = "edituser";
    public const String LostPassword = "lostpassword";
    public const String Categories = "categories";
    public const String Software = "software";
    public const String MySoftware = "my_software";
    public const String Search = "search";
    public const String SoftwareDetails = "software_details";
    public const String SoftwareReviews = "software_reviews";
    public const String PostReview = "post_review";
    public const String MarkAsInstalled = "install";
    public const String MarkAsUninstalled = "uninstall";
  }


  /// <summary>
  /// Names of request parameters. Several differ from their response counterparts, for example the
  /// nickname is sent as "name" and the email as "email" but read back as "mail".
  /// </summary>
  public class FunctionParameters
  {
    public const String Email = "email";
    public const String NewEmail = "new_email";
    public const String Password = "password";
    public const String NewPassword = "new_password";
    public const String OldPassword = "old_password";
    public const String Page = "page";
    public const String NickName = "name";
    public const String DeviceOEM = "device_oem";
    public const String NewNickname = "new_name";
    public const String AuthorizationToken = "auth-token";
    public const String UniqueName = "unique_name";
    /// <summary>
    /// Bracketed names select the sort field and the filter field; the sort direction value comes
    /// from FunctionParametersValues.
    /// </summary>
    public const String OrderByUpdateDate = "order_by[update_date]";
    public const String OrderByFavorites = "order_by[favs]";
    public const String FilterByFeatured = "filter[featured]";
    public const String FilterByTags = "filter[tags]";
    public const String SearchString = "search";
    public const String Rating = "rating";
    public const String Post = "post";
    /// <summary>
    /// Image width and height are sent as "x" and "y".
    /// </summary>
    public const String Width = "x";
    public const String Height = "y";
  }


  /// <summary>
  /// Values sent with the parameters above. Boolean filters use "1" and "0", the same encoding the
  /// flag fields are read with.
  /// </summary>
  public class FunctionParametersValues
  {
    public const String Descending = "desc";
    public const String Ascending = "asc";
    public const String True = "1";
    public const String False = "0"; 
  }


  /// <summary>
  /// Endpoint per interface. ShowCase and BrowseApplications point at the same software URL.
  /// </summary>
  public class RequestURLs
  {
    public const String Registration = "https://catalog.example/users/api/registration/";
    public const String Login = "https://catalog.example/users/api/login/";
    public const String LostPassword = "https://catalog.example/users/api/lostpassword/";
    public const String EditUser = "https://catalog.example/users/api/edituser/";
    public const String Logout = "https://catalog.example/users/api/logout/";
    public const String ShowCase = "https://catalog.example/users/api/software/";
    public const String ApplicationDetails = "https://catalog.example/users/api/software_details/";
    public const String Categories = "https://catalog.example/users/api/categories/";
    public const String ApplicationReviews = "https://catalog.example/users/api/software_reviews/";
    public const String PostReview = "https://catalog.example/users/api/post_review/";
    public const String MyApplications = "https://catalog.example/users/api/my_software/";
    public const String Search = "https://catalog.example/users/api/search/";
    public const String BrowseApplications = "https://catalog.example/users/api/software/";
    public const String ApplicationImage = "https://catalog.example/users/api/image/";
    public const String MarkAsInstalled = "https://catalog.example/users/api/install/";
    public const String MarkAsUninstalled = "https://catalog.example/users/api/uninstall/";
  }


  public class ResponseFormats
  {
    /// <summary>
    /// Custom DateTime pattern: four-digit year, two-digit month and day, then 24-hour time with
    /// seconds, all in fixed-width numbers.
    /// </summary>
    public const String Date = "yyyy-MM-dd HH:mm:ss";
  }
}

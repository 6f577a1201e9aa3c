/*
 * Enumerations shared by the client: server error codes, grouped by hundreds per interface area,
 * plus interface kinds, request method, request status, sort direction, showcase lists and
 * standard ad sizes.
 */
namespace Dallevia
{
  public enum ErrorCode
  {
    UnknownError = 0,
    DataValidationError = 100,
    InvalidEmailOrPassword = 101,
    PasswordTooShort = 102,
    EmailTooShort = 103,
    PasswordTooLong = 104,
    EmailTooLong = 105,
    InvalidPassword = 106,
    InvalidEmailAddress = 107,
    EmailAlreadyUsed = 108,
    NicknameTooShort = 109,
    NicknameTooLong = 110,
    EmailDoesNotExist = 111,
    InvalidTags = 202,
    TagsIsMissing = 301,
    InvalidSearchQuery = 401,
    InvalidMinimumRating = 402,
    MinimumRatingNotPositive = 403,
    InvalidMinimumReviews = 404,
    MinimumReviewsNotPositive = 405,
    InvalidNotOlderThan = 406,
    NotOlderThanNotPositive = 407,
    InvalidAuthorization = 501,
    ApplicationNotFound = 601,
    InvalidMod = 602,
    ReviewTextTooLong = 603,
    ReviewTextTooShort = 603,
    InvalidRating = 604,
    RatingNotPositive = 605,
    INVALID_DOWNLOAD_URL = 701
  }


  public enum InterfaceType
  {
    Unknown = -1,
    Registration = 0,
    Login = 1,
    Logout = 2,
    EditUser = 3,
    GetLostPassword = 4,
    ShowCase = 5,
    Categories = 6,
    Applications = 7,
    MyApps = 8,
    Search = 9,
    AppDetails = 10,
    PostReview = 11
  }


  public enum RequestMethod
  {
    /// <summary>
    /// GET is 1 and POST is 0, so an unset RequestMethod defaults to POST.
    /// </summary>
    GET = 1,
    POST = 0
  }


  public enum RequestStatus
  {
    Valid = 0,
    Invalid = 1
  }


  public enum SortDirection
  {
    Default = 0,
    Ascending = 1,
    Descending = 2
  }
}

namespace Dallevia.Communication
{
  /// <summary>
  /// The three showcase lists a client can ask for.
  /// </summary>
  public enum ShowCaseItemType
  {
    MostPopular = 0,
    Featured = 1,
    WhatsNew = 2
  }
}

namespace Dallevia.Communication.Ads
{
  public enum StandardAdSize
  {
    /// <summary>
    /// Any makes GetImageAd send no preferred width or height.
    /// </summary>
    Any = 0,
    XLarge300x50 = 1,
    Large216x36 = 2,
    Medium168x28 = 3,
    Small120x20 = 4
  }
}

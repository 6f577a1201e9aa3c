/*
 * Requests one ad from an ad service and turns the reply into an image or text ad result. The
 * public GetImageAd and GetTextAd methods first set the shared fields: adType, and optionally the
 * preferred size and keywords. GetAd then builds the query from those fields in OnPrepareRequest.
 * OnParseResponse pulls the ad content, click URL, tracking beacons and size out of the raw reply
 * by plain substring search. OnPostProcessResult downloads and decodes the image for image ads.
 * When GetAd reports no ad, the call falls back to the session's alternative provider.
 */
using System;
using System.Drawing;
using System.IO;
using Dallevia.Web;

namespace Dallevia.Communication.Ads
{
  public class SmaatoAdsProvider : BaseAdsProvider
  {
    public enum AdType { All = 0, Image, Text }


    /// <summary>
    /// The ten placeholders are filled in OnPrepareRequest in this order: publisher, adspace,
    /// device IP, URL-encoded OEM string, device UID, API version, adType, width, height, keywords.
    /// </summary>
    const String QUERY_STRING = "http://soma.smaato.com/oapi/reqAd.jsp?pub={0}&adspace={1}&beacon=true&devip={2}&device={3}&ownid={4}&client={5}&format={6}&position=top&adcount=1&response=XML&width={7}&height={8}&kws={9}";
    const String API_VERSION = "somaapi-316";
    const String PUBLISHER_ID = "YOUR_PUBLISHER_ID";
    const String ADSPACE_ID = "YOUR_ADSPACE_ID";


    /// <summary>
    /// Empty width, height and keywords leave those query parameters blank. The default adType
    /// "ALL" is rejected as an unknown format in OnPostProcessResult, so a public method must set
    /// IMG or TXT first.
    /// </summary>
    private String adType = "ALL", preferedWidth = "", preferedHeight = "", keywords = "";


    public SmaatoAdsProvider( String deviceOEM, String deviceIP, String deviceUID ) :
      base( PUBLISHER_ID, deviceOEM, deviceIP, deviceUID, API_VERSION, QUERY_STRING )
    {
    }


    protected override void OnPrepareRequest( params object[ ] parameters )
    {
      // Clears the previous ad's click URL, beacons and size so a reply that parses to nothing
      // does not carry over old values.
      ActionUrl = String.Empty;
      TrackingPixels = null;
      ActualWidth = 0;
      ActualHeight = 0;
      base.OnPrepareRequest( PUBLISHER_ID, ADSPACE_ID, DeviceIP, HttpUtility.UrlEncode( DeviceOEM ), DeviceUID, API_VERSION, adType, preferedWidth, preferedHeight, keywords );
      // Keywords and size apply to this one request only, so a later plain GetImageAd() sends them
      // blank. adType is not cleared here; each public method sets it again.
      keywords = preferedWidth = preferedHeight = "";
    }


    protected override void OnParseResponse(  )
    {
      // The reply type is found by searching the raw text, and the image type is checked before
      // the text type.
      if ( ResponseRaw.IndexOf( "type=\"IMG\"" ) > 0 )
      {
        // Parse image URL
        String urlString = IO.String.Substring( ResponseRaw, "<link", "</link>" ).Trim(  );
        // Keeps the link text from its first "http:" onward. If the text has no "http:", IndexOf
        // gives -1 and Substring throws.
        Response = urlString.Substring( urlString.IndexOf( "http:" ) );

        // Parse action URL
        ActionUrl = IO.String.Substring( ResponseRaw, "<action target=\"", "\"" ).Trim(  );
        // Same "http:" trimming as for the image link, applied to the first action target
        // attribute.
        ActionUrl = ActionUrl.Substring( ActionUrl.IndexOf( "http:" ) );

        // Parse tracking pixels
        TrackingPixels = IO.String.Substrings( ResponseRaw, "<beacon>", "</beacon>" );
        
        // Actual size of the ad
        ActualWidth = Int32.Parse( IO.String.Substring( ResponseRaw, "width=\"", "\"" ).Trim(  ) );
        // Width and height come from the first width=" and height=" attributes in the reply.
        // Int32.Parse throws if either value is not a number.
        ActualHeight = Int32.Parse( IO.String.Substring( ResponseRaw, "height=\"", "\"" ).Trim(  ) );
      }
      else if ( ResponseRaw.IndexOf( "type=\"TXT\"" ) > 0 )
      {
        // Parse ad text
        Response = IO.String.Substring( ResponseRaw, "<adtext>", "</adtext>" ).Trim(  );

        // Parse action URL
        ActionUrl = IO.String.Substring( ResponseRaw, "<action target=\"", "\"" ).Trim(  );
        ActionUrl = ActionUrl.Substring( ActionUrl.IndexOf( "http:" ) );

        // Parse tracking pixels
        TrackingPixels = IO.String.Substrings( ResponseRaw, "<beacon>", "</beacon>" );
      }
      else
      {
        // A null Response here is what OnPostProcessResult reports as no ad available.
        Response = null;
      }
    }


    protected override void OnPostProcessResult(  )
    {
      // The empty catch swallows every exception, so the throws below only end processing early
      // and leave Response as it is at that point.
      try
      {
        if ( adType == "IMG" )
        {
          // Create image
          String urlString = Response as String;
          if ( String.IsNullOrEmpty( urlString ) )
          {
            throw new ArgumentNullException( "Response", "No ad available" );
          }

          urlString = HttpUtility.HtmlDecode( urlString );
          // Response is nulled before the download, so a failed or non-byte result leaves no ad
          // instead of the URL string.
          Response = null;
          WebService.Send( urlString, true );
          if ( WebService.Result is Byte[ ] )
          {
            // The bitmap reads its stream for as long as it lives, so the stream stays open.
            Response = new Bitmap( new MemoryStream( WebService.Result as Byte[ ] ) );
          }
        }
        else if ( adType == "TXT" )
        {
          // Ad text
          if ( Response == null )
          {
            throw new ArgumentNullException( "Response", "No ad available" );
          }
        }
        else
        {
          // Reached for adType "ALL" or any value other than IMG and TXT.
          throw new ArgumentNullException( "format", "Unknown format" );
        }
      }
      catch {}
    }



    // SERVICE FUNCTIONS
    #region Service Functions

    public ImageAdResult GetImageAd(  )
    {
      // Empty is returned if any step, including the fallback provider, throws.
      ImageAdResult result = ImageAdResult.Empty;

      adType = "IMG";
      try
      {
        String trackingUrl;
        object response;
        if ( GetAd( out trackingUrl, out response ) )
        {
          result = new ImageAdResult( trackingUrl, response as Bitmap );
        }
        else
        {
          // The fallback is the session's alternative provider, not a retry against this service.
          result = Session.Current.AltAdsProvider.GetImageAd(  );
        }
      }
      catch {}

      return result;
    }


    public ImageAdResult GetImageAd( String keywords )
    {
      // Stored for the next request only; OnPrepareRequest clears it after building the query.
      this.keywords = keywords;
      return GetImageAd(  );
    }


    public ImageAdResult GetImageAd( StandardAdSize size )
    {
      // Maps the size to pixel strings, for example Large216x36 gives width "216" and height "36".
      // Any, or an unlisted value, sends both blank.
      switch ( size )
      {
        case StandardAdSize.XLarge300x50:
          preferedWidth = "300";
          preferedHeight = "50";
          break;

        case StandardAdSize.Large216x36:
          preferedWidth = "216";
          preferedHeight = "36";
          break;

        case StandardAdSize.Medium168x28:
          preferedWidth = "168";
          preferedHeight = "28";
          break;

        case StandardAdSize.Small120x20:
          preferedWidth = "120";
          preferedHeight = "20";
          break;

        default:
          preferedWidth = "";
          preferedHeight = "";
          break;
      }
      return GetImageAd(  );
    }


    public ImageAdResult GetImageAd( StandardAdSize size, String keywords )
    {
      this.keywords = keywords;
      // Keywords are stored before the size call, and both are consumed by the same single
      // request.
      return GetImageAd( size );
    }


    public TextAdResult GetTextAd(  )
    {
      // Mirrors GetImageAd but passes the parsed ad text through as a string and needs no
      // download.
      TextAdResult result = TextAdResult.Empty;

      adType = "TXT";
      try
      {
        String trackingUrl;
        Object response;
        if ( GetAd( out trackingUrl, out response ) )
        {
          result = new TextAdResult( trackingUrl, response as String );
        }
        else
        {
          result = Session.Current.AltAdsProvider.GetTextAd(  );
        }
      }
      catch {}

      return result;
    }


    public TextAdResult GetTextAd( String keywords )
    {
      this.keywords = keywords;
      return GetTextAd(  );
    }
    #endregion
  }
}

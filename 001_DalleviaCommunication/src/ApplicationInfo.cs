/*
 * Read-only description of one catalog application, built from the string fields of an
 * ApplicationInfoData record. Numeric, date and flag fields are converted once in the constructor
 * through the RemoteObject string helpers, and the rest are copied as they are.
 */
using System;
using Dallevia.Communication.Data;

namespace Dallevia.Communication
{
  public class ApplicationInfo
  {
    public int Id
    {
      get
      {
        return _Id;
      }
    }
    int _Id;

    public String UniqueName
    {
      get
      {
        return _UniqueName;
      }
    }
    String _UniqueName;

    public String Title
    {
      get
      {
        return _Title;
      }
    }
    String _Title;

    public String Tags
    {
      get
      {
        return _Tags;
      }
    }
    String _Tags;

    public String Summary
    {
      get
      {
        return _Summary;
      }
    }
    String _Summary;

    public DateTime LastUpdate
    {
      get
      {
        return _LastUpdate;
      }
    }
    DateTime _LastUpdate;

    public int Downloads
    {
      get
      {
        return _Downloads;
      }
    }
    int _Downloads;

    public float Rating
    {
      get
      {
        return _Rating;
      }
    }
    float _Rating;

    public int TotalVotes
    {
      get
      {
        return _TotalVotes;
      }
    }
    int _TotalVotes;


    public bool Featured
    {
      get
      {
        return _Featured;
      }
    }
    bool _Featured;


    public int Favorites
    {
      get
      {
        return _Favorites;
      }
    }
    int _Favorites;


    public bool Market
    {
      get
      {
        return _Market;
      }
    }
    bool _Market;


    public String Image
    {
      get
      {
        return _Image;
      }
    }
    String _Image;


    public String MirrorLink
    {
      get
      {
        return _MirrorLink;
      }
    }
    String _MirrorLink;


    public String Version
    {
      get
      {
        return _Version;
      }
    }
    String _Version;


    public bool Installed
    {
      get
      {
        return _Installed;
      }
    }
    bool _Installed;


    public String InstalledVersion
    {
      get
      {
        return _InstalledVersion;
      }
    }
    String _InstalledVersion;


    public bool NewUpdate
    {
      get
      {
        // Both version strings go through StringToFloat, so Version "2.1" with InstalledVersion
        // "2.0" gives true, but only when Installed is set.
        return Installed && RemoteObject.StringToFloat( Version ) > RemoteObject.StringToFloat( InstalledVersion );
      }
    }


    /// <summary>
    /// Internal, so instances come only from within this assembly, one per received data record.
    /// </summary>
    internal ApplicationInfo( ApplicationInfoData Data )
    {
      _Id = RemoteObject.StringToInt( Data.Id );
      _UniqueName = Data.UniqueName;
      _Title = Data.Title;
      _Tags = Data.Tags;
      _Summary = Data.Summary;
      _LastUpdate = RemoteObject.StringToDateTime( Data.LastUpdate );
      _Rating = RemoteObject.StringToFloat( Data.Rating );
      _Downloads = RemoteObject.StringToInt( Data.Downloads );
      _TotalVotes = RemoteObject.StringToInt( Data.TotalVotes );
      _Favorites = RemoteObject.StringToInt( Data.Favorites );
      // A flag is true only when the field converts to the integer 1. Any other value, such as 0
      // or 2, gives false.
      _Featured = RemoteObject.StringToInt( Data.Featured ) == 1;
      _Market = RemoteObject.StringToInt( Data.Market ) == 1;
      // The Image property holds the thumbnail field; the screenshot fields are not kept.
      _Image = Data.ImageThumbnail;
      _MirrorLink = Data.MirrorLink;
      _Version = Data.Version;
      _Installed = RemoteObject.StringToInt( Data.Installed ) == 1;
      _InstalledVersion = Data.InstalledVersion;
    }
  }
}

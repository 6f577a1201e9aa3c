/*
 * Process-wide session state reached through Session.Current. It lazily creates the catalog
 * objects, such as the user, showcase, categories, search, browse lists, my applications and
 * reviews. It also holds the authorization token, version information and the two ad providers.
 * Desync resets each catalog object created so far and clears the token.
 */
using System;
using System.Reflection;
using Dallevia.Communication.Ads;

namespace Dallevia.Communication
{
  public class Session : RemoteObject
  {
    public static Session Current
    {
      get
      {
        // Created on first access and kept for the process lifetime; the private constructor
        // leaves this as the only way to get an instance.
        if ( _Current == null )
        {
          _Current = new Session(  );
        }

        return _Current;
      }
    }
    private static Session _Current = null;


    private Session(  )
    {
    }


    public User User
    {
      get
      {
        if ( _User == null )
        {
          _User = new User(  );
        }

        return _User;
      }
    }
    private User _User;


    public ShowCase ShowCase
    {
      get
      {
        if ( _ShowCase == null )
        {
          _ShowCase = new ShowCase(  );
        }

        return _ShowCase;
      }
    }
    private ShowCase _ShowCase;


    public RootCategory RootCategory
    {
      get
      {
        if ( _RootCategory == null )
        {
          _RootCategory = new RootCategory(  );
        }

        return _RootCategory;
      }
    }
    private RootCategory _RootCategory;


    public Search Search
    {
      get
      {
        if ( _Search == null )
        {
          _Search = new Search(  );
        }

        return _Search;
      }
    }
    private Search _Search;


    public BrowseApplications Applications
    {
      get
      {
        if ( _Applications == null )
        {
          _Applications = new BrowseApplications(  );
        }

        return _Applications;
      }
    }
    private BrowseApplications _Applications;


    public MyApplications MyApps
    {
      get
      {
        if ( _MyApps == null )
        {
          _MyApps = new MyApplications(  );
        }

        return _MyApps;
      }
    }
    private MyApplications _MyApps;


    public ApplicationReviews AppReviews
    {
      get
      {
        if ( _AppReviews == null )
        {
          _AppReviews = new ApplicationReviews( "" );
        }

        return _AppReviews;
      }
    }
    private ApplicationReviews _AppReviews;


    public bool IsValid
    {
      get
      {
        // The session counts as logged in exactly when a non-empty authorization token is held.
        // Desync clears it back to empty.
        return!String.IsNullOrEmpty( AuthorizationToken );
      }
    }


    public String AuthorizationToken
    {
      get
      {
        return _AuthorizationToken;
      }
			
      internal set
      {
        _AuthorizationToken = value;
      }
    }
    private String _AuthorizationToken = String.Empty;


    public int NewUpdates
    {
      get
      {
        return _NewUpdates;
      }
			
      set
      {
        _NewUpdates = value;
      }
    }
    private int _NewUpdates;


    public Version CurrentVersion
    {
      get
      {
        if ( _CurrentVersion.Build == 0 )
        {
          _CurrentVersion = Assembly.GetExecutingAssembly(  ).GetName(  ).Version;
        }
			
        return _CurrentVersion;
      }
    }
    private Version _CurrentVersion = new Version( 1, 0, 0, 0 );


    public Version LatestVersion
    {
      get
      {
        return _LatestVersion;
      }
			
      internal set
      {
        _LatestVersion = value;
      }
    }
    private Version _LatestVersion = new Version( 1, 0, 0, 0 );


    public String LatestVersionLink
    {
      get
      {
        return _LatestVersionLink;
      }
			
      internal set
      {
        _LatestVersionLink = value;
      }
    }
    private String _LatestVersionLink = String.Empty;


    public QuattroWirelessAdsProvider AdsProvider
    {
      get
      {
        if ( _AdsProvider == null )
        {
          // The OEM argument joins manufacturer and OEM info with an underscore.
          _AdsProvider = new QuattroWirelessAdsProvider( IO.Device.Manufacturer + "_" + IO.Device.OemInfo, IO.Device.IP, IO.Device.UID );
        }
        return _AdsProvider;
      }
    }
    private QuattroWirelessAdsProvider _AdsProvider;

    public DalleviaAdsProvider AltAdsProvider
    {
      get
      {
        if ( _AltAdsProvider == null )
        {
          // This provider is the one SmaatoAdsProvider falls back to when it gets no ad.
          _AltAdsProvider = new DalleviaAdsProvider(  );
        }
        return _AltAdsProvider;
      }
    }
    private DalleviaAdsProvider _AltAdsProvider;
    

    /// <summary>
    /// Only objects already created are reset, so calling this never triggers lazy creation.
    /// </summary>
    override public void Desync(  )
    {
      if ( _User != null )
      {
        _User.Desync(  );
      }

      if ( _ShowCase != null )
      {
        _ShowCase.Desync(  );
      }

      if ( _RootCategory != null )
      {
        _RootCategory.Desync(  );
      }

      if ( _Search != null )
      {
        _Search.Desync(  );
      }

      if ( _Applications != null )
      {
        _Applications.Desync(  );
      }

      if ( _MyApps != null )
      {
        _MyApps.Desync(  );
      }

      // Session.Current is this same singleton, so this clears this session's token and IsValid
      // becomes false.
      Session.Current.AuthorizationToken = String.Empty;
      base.Desync(  );
    }


    override public bool IsConsistent
    {
      get
      {
        throw new NotImplementedException(  );
      }
    }
  }
}

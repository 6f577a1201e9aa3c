/*
 * Exception types for catalog calls. InterfaceException adds the interface name to its message.
 * InvalidRequestException carries the server's error code and message, and
 * InvalidAuthorizationException is the fixed case for error 501.
 */
using System;
using Dallevia.Communication;

namespace Dallevia
{
  public abstract class InterfaceException : Exception
  {
    private String _Interface = String.Empty;

    public override string Message
    {
      get
      {
        if ( !String.IsNullOrEmpty( _Interface ) )
        {
          // With an interface name, the message becomes the base message followed by the name in
          // quotes. Without one, the plain base message is returned.
          return String.Format( "{0} \"{1}\"", base.Message, _Interface );
        }

        return base.Message;
      }
    }

    public InterfaceException(  ) : base(  ) {  }

    /// <summary>
    /// Uses Exception's default message, so Message is the framework default text plus the quoted
    /// interface name.
    /// </summary>
    public InterfaceException( String Interface ) : base(  )
    {
      _Interface = Interface;
    }
  }


  public class UnknownInterfaceException : InterfaceException
  {
    public UnknownInterfaceException( String Interface ) : base( Interface )
    {
    }
  }


  public class InvalidResponseException : InterfaceException
  {
    public InvalidResponseException(  ) : base(  )
    {
    }


    public InvalidResponseException( String Interface ) : base( Interface )
    {
    }
  }


  public class InvalidRequestException : Exception
  {
    public ErrorCode ErrorCode
    {
      get
      {
        return _ErrorCode;
      }

      set
      {
        _ErrorCode = value;
      }
    }
    private ErrorCode _ErrorCode;


    public String ServerMessage
    {
      get
      {
        return _ServerMessage;
      }

      set
      {
        _ServerMessage = value;
      }
    }
    private String _ServerMessage = String.Empty;


    /// <summary>
    /// Private, so every construction must supply an error code and server message, including in
    /// subclasses.
    /// </summary>
    private InvalidRequestException(  ) {  }


    public InvalidRequestException( ErrorCode ErrorCode, String ServerMessage ) : base(  )
    {
      _ErrorCode = ErrorCode;
      _ServerMessage = ServerMessage;
    }
  }


  public class InvalidAuthorizationException : InvalidRequestException
  {
    /// <summary>
    /// Fixed to ErrorCode.InvalidAuthorization (501) with a constant message.
    /// </summary>
    public InvalidAuthorizationException(  ) : base( ErrorCode.InvalidAuthorization, "Invalid authorization" )
    {
    }
  }
}

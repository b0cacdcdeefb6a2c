using System;

namespace BackendLibrary.Backend.ModelFolder
{
  public enum BuildMode
  {
    Test,
    Release
  }

  /// <summary>
  /// A server the app talks to. Its root (scheme://host:port) is read from its own environment
  /// variable, so it can point at any machine.
  /// </summary>
  public class Server
  {
    public static readonly Server TEST_SERVER = new Server( "TEST_SERVER_ROOT" );
    public static readonly Server RELEASE_SERVER = new Server( "RELEASE_SERVER_ROOT" );

    private readonly String _rootVariable;

    private Server( String rootVariable )
    {
      _rootVariable = rootVariable;
    }

    public String UrlGet
    {
      get { return ( Environment.GetEnvironmentVariable( _rootVariable ) ?? "http://127.0.0.1:8080" ) + "/request"; }
    }

    public static String GetRoot( String url )
    {
      return new Uri( url ).GetLeftPart( UriPartial.Authority );
    }
  }
}

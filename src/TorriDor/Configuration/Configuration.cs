/*
 * Holds the application's fixed settings as read-only static properties, with the server addresses
 * derived from the build mode.
 */
using BackendLibrary.Backend.ModelFolder;

namespace TorriDor.Configuration 
{
  public static class Configuration 
  {
    public static BuildMode BuildMode {
      get { return BuildMode.Release; }
    }

    public static int PartnerId {
      get { return 925; }
    }

    public static int VersionPrefix {
      get { return 30; }
    }

    public static int DefaultLanguageId {
      get { return 9; }
    }

    public static string ApplicationName {
      get { return "BrireTix"; }
    }

    public static string ProtocolVersion {
      get { return "9"; }
    }

    public static string ServerUrl {
      get {
				// BuildMode returns Release as written, so this yields the release server;
				// LogServerUrl below inherits that choice through ServerUrl.
				return (BuildMode == BuildMode.Test ? Server.TEST_SERVER.UrlGet : Server.RELEASE_SERVER.UrlGet);
      }
    }

    public static string LogServerUrl {
			get { return Server.GetRoot(ServerUrl) + "/logwriter/logs/clients/"; }
    }
  }
}

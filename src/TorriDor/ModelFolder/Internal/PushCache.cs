using System.Collections.Generic;

namespace TorriDor.ModelFolder.Internal
{
  /// <summary>
  /// The received push messages, kept in memory.
  /// </summary>
  public static class PushCache
  {
    public static readonly List<LpPushMessage> Messages = new List<LpPushMessage>();

    public static void DeleteMessage( LpPushMessage message )
    {
      lock( Messages )
      {
        Messages.Remove( message );
      }
    }
  }
}

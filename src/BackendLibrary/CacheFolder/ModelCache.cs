/*
 * Stores the last client id as a plain text file in the user's personal folder; a missing file
 * reads back as null.
 */
using System;
using System.IO;

namespace BackendLibrary.CacheFolder
{
  public static class ModelCache
  {
    private static readonly String CLIENT_ID_FILE = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.Personal ), ".lastclientid" );

    public static String GetLastClientId()
    {
      return File.Exists( CLIENT_ID_FILE ) ? File.ReadAllText( CLIENT_ID_FILE ) : null;
    }

    public static void SetLastClientId( String clientId )
    {
      // Overwrites any id stored before.
      File.WriteAllText( CLIENT_ID_FILE, clientId );
    }
  }
}

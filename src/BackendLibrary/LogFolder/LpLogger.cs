/*
 * Writes log lines to the console as a level letter, the message and, when an exception is given,
 * its message. The four LOG_ methods differ only in the letter.
 */
using System;

namespace BackendLibrary.LogFolder
{
  public static class LpLogger
  {
    public static void LOG_D( String message, Exception ex = null ) { Write( "D", message, ex ); }
    public static void LOG_I( String message, Exception ex = null ) { Write( "I", message, ex ); }
    public static void LOG_W( String message, Exception ex = null ) { Write( "W", message, ex ); }
    public static void LOG_E( String message, Exception ex = null ) { Write( "E", message, ex ); }

    private static void Write( String level, String message, Exception ex )
    {
      Console.WriteLine( level + " " + message + ( ex == null ? "" : ": " + ex.Message ) );
    }
  }
}

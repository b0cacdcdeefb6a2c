/*
 * Posts XML over one shared HttpClient and retries after any failure until the given number of
 * tries is used up.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

using BackendLibrary.LogFolder;

namespace BackendLibrary.Backend.EngineFolder.Network
{
  public static class ServerRequester
  {
    private static readonly HttpClient CLIENT = new HttpClient();

    /// <summary>
    /// Posts the XML to the url, up to tries times; throws when every try fails, else returns the
    /// answer's body.
    /// </summary>
    public static async Task<String> SendPostRequest( String xml, String command, int tries, String url, bool logRequest, bool logAnswer )
    {
      // The loop has no upper bound. It ends by returning an answer or by letting the last failure
      // escape through the catch filter. With tries 3, failures on tries 1 and 2 are logged and a
      // failure on try 3 is thrown; with tries 1 or less, the first failure is thrown.
      for( int attempt = 1; ; attempt++ )
      {
        try
        {
          if( logRequest )
          {
            LpLogger.LOG_D( command + " request: " + xml );
          }
          HttpResponseMessage response = await CLIENT.PostAsync( url, new StringContent( xml, Encoding.UTF8, "text/xml" ) );
          // The body is read before the status check, so an error status throws after reading the
          // body but before the answer is logged.
          String answer = await response.Content.ReadAsStringAsync();
          response.EnsureSuccessStatusCode();
          if( logAnswer )
          {
            LpLogger.LOG_D( command + " answer: " + answer );
          }
          return answer;
        }
        catch( Exception ex ) when( attempt < tries )
        {
          LpLogger.LOG_W( command + " request failed, try " + attempt, ex );
        }
      }
    }
  }
}

using System;

namespace BackendLibrary
{
  /// <summary>
  /// The app's clock.
  /// </summary>
  public static class LpDateTime
  {
    public static DateTime Now
    {
      get { return DateTime.Now; }
    }
  }
}

using System;

namespace TorriDor.ModelFolder.Internal
{
  /// <summary>
  /// A received push message; a detailed one carries its push id.
  /// </summary>
  public class LpPushMessage
  {
    public bool PreparingToSend { get; set; }
    public long? PushId { get; set; }
    public long Timestamp { get; set; }
    public String Hash { get; set; }
    public String Message { get; set; }
    public int Build { get; set; }

    public bool IsDetailed()
    {
      return PushId.HasValue;
    }
  }
}

using System;

using BackendLibrary.CacheFolder;

namespace BackendLibrary.Backend.ModelFolder
{
  public class Model
  {
    /// <summary>
    /// The id the server knows this device by: the cached one, or a new one on a first start.
    /// </summary>
    public String ClientId { get; private set; }

    public Model()
    {
      ClientId = ModelCache.GetLastClientId() ?? Guid.NewGuid().ToString();
      ModelCache.SetLastClientId( ClientId );
    }
  }
}

using System;

using BackendLibrary.Backend.EngineFolder;

namespace BackendLibrary.Backend.Utils.Messages
{
  public enum MessageLogicType
  {
    SorryFunctionUnvailable
  }

  /// <summary>
  /// A message with an OK button, shown through the engine's frontend.
  /// </summary>
  public static class ApplicationMessage
  {
    public static void CreateOkMessage( MessageLogicType type, String text )
    {
      Engine.Instance.Frontend.ShowPopup( text );
    }
  }
}

/*
 * Holds the app-wide engine. Constructing one keeps the given frontend, builds a new Model (which
 * reads or creates the client id) and a PaymentProcessingModel, and then becomes Instance; a later
 * construction replaces it.
 */
using BackendLibrary.Backend.ModelFolder;
using BackendLibrary.Backend.PaymentProcessing.Internal;

namespace BackendLibrary.Backend.EngineFolder
{
  /// <summary>
  /// The engine singleton: Instance stays null until one is made.
  /// </summary>
  public class Engine
  {
    public static Engine Instance { get; private set; }

    public Model Model { get; private set; }
    public PaymentProcessingModel PaymentProcessingModel { get; private set; }
    public IFrontend Frontend { get; private set; }

    public Engine( IFrontend frontend )
    {
      Frontend = frontend;
      Model = new Model();
      PaymentProcessingModel = new PaymentProcessingModel();
      // Set last, so Instance turns non-null only once the members above exist.
      Instance = this;
    }
  }
}

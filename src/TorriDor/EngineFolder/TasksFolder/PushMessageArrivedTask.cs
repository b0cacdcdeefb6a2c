/*
 * Reports a received push message to the server as an XML push-received request, then removes it
 * from the local push cache. The constructor marks the message as being prepared for sending, and
 * DoActions clears that flag whether the request succeeds or throws. Detailed messages are
 * identified by push id only, while other messages carry their timestamp, hash and text.
 */
using System;
using System.Xml;
using System.Text;

using BackendLibrary;
using BackendLibrary.Backend.EngineFolder;
using BackendLibrary.Backend.EngineFolder.Network;
using BackendLibrary.Backend.TasksFolder;
using BackendLibrary.CacheFolder;
using BackendLibrary.LogFolder;

using TorriDor.ModelFolder.Internal;

namespace TorriDor.EngineFolder.TasksFolder 
{
  public class PushMessageArrivedTask : Task 
  {
    private readonly LpPushMessage _message;

    public PushMessageArrivedTask( LpPushMessage message ) 
      : base( "PushMessageArrivedTask", false )
    {
      message.PreparingToSend = true;
      _message = message;
    }

    public override void ExecuteTask() 
    {
      // The returned task is not awaited, so ExecuteTask returns once the asynchronous send
      // begins, and failures are caught inside DoActions.
      DoActions();
    }

    public async System.Threading.Tasks.Task DoActions()
    {
      try 
      {
        String clientId;

        // Without a loaded engine model, the last cached client id is used instead.
        if( Engine.Instance == null || Engine.Instance.Model == null ) 
        {
          clientId = ModelCache.GetLastClientId();
        }
        else 
        {
          clientId = Engine.Instance.Model.ClientId;
        }

        String urlServer = LpBackend.GetServerAddress();
        String command = "push-received";

        StringBuilder xmlRequest = new StringBuilder();
        using( XmlWriter writer = XmlWriter.Create( xmlRequest ) ) 
        {
          writer.WriteProcessingInstruction( "xml", "version=\"1.0\" encoding=\"utf-8\"" );
          writer.WriteStartElement( "request" );

          writer.WriteAttributeString( "type", command );
          writer.WriteAttributeString( "protocol-version", Configuration.Configuration.ProtocolVersion );
          writer.WriteAttributeString( "client-id", clientId );

          if( _message.IsDetailed() ) 
          {
            writer.WriteAttributeString( "push-id", _message.PushId.ToString() );
          }
          else 
          {
            writer.WriteStartElement( "message" );

            writer.WriteAttributeString( "timestamp", _message.Timestamp.ToString() );
            writer.WriteAttributeString( "hash", _message.Hash );
            writer.WriteCData( _message.Message );

            writer.WriteEndElement();
          }

          writer.WriteStartElement( "application" );
          writer.WriteAttributeString( "build", _message.Build.ToString() );
          writer.WriteEndElement();

          writer.WriteEndElement();
        }

        // The Replace turns any utf-16 encoding name in the text into utf-8 before the XML is
        // posted.
        await ServerRequester.SendPostRequest( xmlRequest.ToString().Replace( "utf-16", "utf-8" ), command, 1, urlServer, true, true );

        // Reached only if the send completes without an exception, so a failed report leaves the
        // message in the cache.
        PushCache.DeleteMessage( _message );

        _message.PreparingToSend = false;
      }
      catch( Exception ex ) 
      {
        LpLogger.LOG_W( "Error at sending info about push: " + _message.Message, ex );
        _message.PreparingToSend = false;
      }
    }
  }
}

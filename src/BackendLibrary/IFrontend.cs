using System;

namespace BackendLibrary
{
  /// <summary>
  /// What the backend asks of the screen.
  /// </summary>
  public interface IFrontend
  {
    void ShowPopup( String message );
    void ShowOrderStatus( long orderId, String status );
    void LoadFullWallet();
    void OnContentUpdated( int updateType );
  }
}

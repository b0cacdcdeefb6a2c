using System;

namespace BackendLibrary.Backend.PaymentProcessing.Internal
{
  /// <summary>
  /// The payment under way: the amount to charge and the sender of a wallet's token for its order,
  /// both set when the order is sent.
  /// </summary>
  public class PaymentProcessingModel
  {
    public decimal Amount { get; set; }
    public Func<String, System.Threading.Tasks.Task> TokenSender { get; set; }

    public void ProceedWithAppleOrAndroidPay( String token )
    {
      TokenSender( token );
    }
  }
}

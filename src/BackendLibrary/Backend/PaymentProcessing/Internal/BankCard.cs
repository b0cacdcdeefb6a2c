/*
 * Card data: the brands that LpBackendUtils.GetCardType chooses from, plus the id and mask a saved
 * card is known by.
 */
using System;

namespace BackendLibrary.Backend.PaymentProcessing.Internal
{
  public class ProductBankCard
  {
    public enum Types
    {
      Unknown,
      Visa,
      MasterCard,
      Maestro,
      AmericanExpress,
      DinersClub,
      DiscoverCard,
      InterPayment
    }
  }

  /// <summary>
  /// A saved card.
  /// </summary>
  public class BankCard
  {
    public int BankCardId { get; set; }
    public String CardMask { get; set; }
  }
}

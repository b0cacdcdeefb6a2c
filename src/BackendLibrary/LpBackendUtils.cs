/*
 * Works out a card's brand from the leading digits of its mask.
 */
using System;
using System.Linq;

using BackendLibrary.Backend.PaymentProcessing.Internal;

namespace BackendLibrary
{
  public static class LpBackendUtils
  {
    /// <summary>
    /// The card's brand from the leading digits of its mask (the issuer's number ranges).
    /// </summary>
    public static ProductBankCard.Types GetCardType( String cardMask )
    {
      // Only the leading run of digits counts, cut to four and padded on the right with zeros.
      // "5412****" gives 5412 and "37" gives 3700. A mask that does not start with a digit gives
      // 0, which matches no rule and so returns Unknown.
      int four = int.Parse( new String( cardMask.TakeWhile( char.IsDigit ).Take( 4 ).ToArray() ).PadRight( 4, '0' ) );
      int three = four / 10;
      int two = four / 100;

      // Checks run in this order and the first match wins. For 5412, the Visa, Amex, Diners,
      // Discover, InterPayment and Maestro tests all fail, and 54 falls in 51–55, so the result is
      // MasterCard.
      if( two / 10 == 4 )
        return ProductBankCard.Types.Visa;
      if( two == 34 || two == 37 )
        return ProductBankCard.Types.AmericanExpress;
      if( ( three >= 300 && three <= 305 ) || two == 36 || two == 38 )
        return ProductBankCard.Types.DinersClub;
      if( four == 6011 || ( three >= 644 && three <= 649 ) || two == 65 )
        return ProductBankCard.Types.DiscoverCard;
      if( three == 636 )
        return ProductBankCard.Types.InterPayment;
      if( two == 50 || ( two >= 56 && two <= 58 ) || four == 6304 || four == 6759 )
        return ProductBankCard.Types.Maestro;
      if( ( two >= 51 && two <= 55 ) || ( four >= 2221 && four <= 2720 ) )
        return ProductBankCard.Types.MasterCard;
      return ProductBankCard.Types.Unknown;
    }
  }
}

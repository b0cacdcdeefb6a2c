/*
 * Fixed English texts for the checkout screen and messages.
 */
using System;

namespace BackendLibrary.Utils.i18n
{
  public static class I18N
  {
    public const String CHECKOUT_HEADER = "Checkout";
    public const String DO_SUBTOTAL = "Subtotal";
    public const String DO_TAX = "Tax";
    public const String DO_TIP = "Tip";
    public const String DO_TOTAL = "Total";
    public const String CHECKOUT_DELIVERY_TIME = "Delivery time";
    public const String CHECKOUT_PICKUP_TIME = "Pickup time";
    public const String ORDERING_TIME_LATER = "Later";
    public const String ORDERING_PAY_WITH_CARD_HEADER = "Pay with card";
    public const String ORDERING_PAY_WITH_ANOTHER_CARD = "Another card";
    public const String PAY_WITH_NEW_CARD = "New card";
    public const String SORRY_FUNCTION_UNVAILABLE = "Sorry, this function is unavailable";

    /// <summary>
    /// Only hours and minutes, in 24-hour form: 9:05 PM gives "ASAP (21:05)".
    /// </summary>
    public static String ORDERING_TIME_ASAP( DateTime time )
    {
      return "ASAP (" + time.ToString( "HH:mm" ) + ")";
    }
  }
}

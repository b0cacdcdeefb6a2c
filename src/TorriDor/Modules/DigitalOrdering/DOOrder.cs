/*
 * Models the order at checkout. It works out subtotal, tax, tip and total from the zone's
 * percents, lists the days and quarter-hour times that can still be chosen, checks a chosen time
 * and sends the order. All time limits rest on AsapTime, which is now plus the zone's preparation
 * minutes. SetDate must come before SetTime, which reads the stored date. For Android Pay, Pay
 * stores the amount and a token sender in the engine's PaymentProcessingModel and asks the screen
 * for the full wallet; the wallet's token later goes out through that sender.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

using BackendLibrary;
using BackendLibrary.Backend.PaymentProcessing.Internal;
using BackendLibrary.LogFolder;

namespace TorriDor.Modules.DigitalOrdering
{
  /// <summary>
  /// The order at checkout.
  /// </summary>
  public class DOOrder
  {
    public enum CheckoutFieldType
    {
      Subtotal,
      Tax,
      Tip,
      Total
    }

    public enum CompleteOrderTypes
    {
      Asap,
      Custom
    }

    private const String DATE_FORMAT = "yyyy-MM-dd";
    private const int TIME_STEP_MINUTES = 15;

    private readonly decimal _subtotal;
    private String _date;

    public DOZone CurrentZone { get; private set; }
    public DOProcess Process { get; private set; }
    public String Address { get; private set; }
    public int SelectedTipPercent { get; set; }
    public DateTime AsapTime { get; private set; }
    public CompleteOrderTypes CompleteOrderType { get; set; }

    public DOOrder( DOZone zone, DOProcess process, String address, decimal subtotal )
    {
      CurrentZone = zone;
      Process = process;
      Address = address;
      _subtotal = subtotal;
      SelectedTipPercent = zone.DefaultTip;
      ResetAsapTime();
    }

    /// <summary>
    /// Subtotal and Total are always listed. Tax is added only for a positive tax percent, and Tip
    /// only when the zone offers tips.
    /// </summary>
    public List<CheckoutFieldType> GetCheckoutStructure()
    {
      List<CheckoutFieldType> fields = new List<CheckoutFieldType> { CheckoutFieldType.Subtotal };
      if( CurrentZone.TaxPercent > 0 )
        fields.Add( CheckoutFieldType.Tax );
      if( CurrentZone.Tips.Count > 0 )
        fields.Add( CheckoutFieldType.Tip );
      fields.Add( CheckoutFieldType.Total );
      return fields;
    }

    public String GetSubtotalSum() { return Text( _subtotal ); }
    public String GetTaxSum() { return Text( Percent( CurrentZone.TaxPercent ) ); }
    public String GetTipSum( int percent ) { return Text( Percent( percent ) ); }
    /// <summary>
    /// Each part is rounded to cents before adding. A subtotal of 10.05 with 8.25% tax and a 15%
    /// tip gives tax 0.83 (from 0.829125), tip 1.51 (from 1.5075) and total 12.39.
    /// </summary>
    public String GetTotalSum( int percent ) { return Text( _subtotal + Percent( CurrentZone.TaxPercent ) + Percent( percent ) ); }

    public String PaymentButtonName()
    {
      return "Pay " + GetTotalSum( SelectedTipPercent );
    }

    private decimal Percent( decimal percent )
    {
      // Math.Round defaults to banker's rounding, so an exact half cent goes to the even cent: 5%
      // of 2.50 is 0.125, which becomes 0.12.
      return Math.Round( _subtotal * percent / 100, 2 );
    }

    private static String Text( decimal sum )
    {
      // The invariant culture always uses a dot separator, which Pay relies on when it parses the
      // total back.
      return sum.ToString( "0.00", CultureInfo.InvariantCulture );
    }

    public void ResetAsapTime()
    {
      // Taken from the time of the call and fixed until this is called again.
      AsapTime = LpDateTime.Now.AddMinutes( CurrentZone.PreparationMinutes );
    }

    /// <summary>
    /// The days the zone takes orders for, from today, keyed by their shown text.
    /// </summary>
    public Dictionary<String, DateTime> GetDateControlValues( out String currentDate )
    {
      Dictionary<String, DateTime> days = new Dictionary<String, DateTime>();
      for( int i = 0; i < CurrentZone.OrderDays; i++ )
      {
        DateTime day = LpDateTime.Now.Date.AddDays( i );
        // A day is offered only if its closing time is not before ASAP. At 21:50, with a 22:00
        // close and 20 preparation minutes, ASAP is 22:10, so today is left out.
        if( day + CurrentZone.CloseTime >= AsapTime )
          days[ day.ToString( DATE_FORMAT ) ] = day;
      }
      // Null when no day qualifies, for example when OrderDays is 0.
      currentDate = days.Keys.FirstOrDefault();
      return days;
    }

    public DateTime GetDeliveryTimeMin( String date ) { return Day( date ) + CurrentZone.OpenTime; }
    public DateTime GetDeliveryTimeMax( String date ) { return Day( date ) + CurrentZone.CloseTime; }

    private static DateTime Day( String date )
    {
      // The date must be in the yyyy-MM-dd form used for the keys; any other text throws.
      return DateTime.ParseExact( date, DATE_FORMAT, CultureInfo.InvariantCulture );
    }

    /// <summary>
    /// The delivery times of the day, in steps, not before ASAP.
    /// </summary>
    public List<String> GetTimeControlValues( String date, out String selectedTime )
    {
      List<String> times = new List<String>();
      // Steps 15 minutes at a time from opening to closing, both inclusive, and keeps those at or
      // after ASAP. With opening 10:00, closing 11:00 and ASAP 10:20, this gives 10:30, 10:45 and
      // 11:00.
      for( DateTime time = GetDeliveryTimeMin( date ); time <= GetDeliveryTimeMax( date ); time = time.AddMinutes( TIME_STEP_MINUTES ) )
      {
        if( time >= AsapTime )
          times.Add( time.ToString( "HH:mm" ) );
      }
      // Null when no step is left, for example when ASAP is after closing.
      selectedTime = times.FirstOrDefault();
      return times;
    }

    public System.Threading.Tasks.Task SetDate( String date )
    {
      // Only stores the date; it is not checked here.
      _date = date;
      return System.Threading.Tasks.Task.CompletedTask;
    }

    /// <summary>
    /// False for a time outside the chosen day's bounds or before ASAP.
    /// </summary>
    public System.Threading.Tasks.Task<bool> SetTime( String time )
    {
      DateTime parsed;
      // Only the time of day is parsed, in the device culture, and placed on the stored date.
      // Unparsable text becomes MinValue, which fails the checks below.
      DateTime candidate = DateTime.TryParse( time, CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed ) ? Day( _date ) + parsed.TimeOfDay : DateTime.MinValue;
      // Uses the same bounds as GetTimeControlValues but not the 15-minute grid, so 10:07 passes
      // if it is within hours and after ASAP.
      return System.Threading.Tasks.Task.FromResult( candidate >= GetDeliveryTimeMin( _date ) && candidate <= GetDeliveryTimeMax( _date ) && candidate >= AsapTime );
    }

    /// <summary>
    /// Sends the order; for Android Pay the payment goes on with the wallet's token.
    /// </summary>
    public async System.Threading.Tasks.Task Pay( String date, String time, DOEngine.PaymentTypes paymentType, Dictionary<String, String> answers, BankCard bankCard, String addressDetails )
    {
      try
      {
        // The total is worked out once, so the total sent and the wallet amount use the same tip.
        String total = GetTotalSum( SelectedTipPercent );
        XElement answer = await LpBackend.SendRequest( "order", writer =>
        {
          writer.WriteAttributeString( "date", date );
          writer.WriteAttributeString( "time", time );
          writer.WriteAttributeString( "tip", SelectedTipPercent.ToString() );
          writer.WriteAttributeString( "total", total );
          writer.WriteAttributeString( "payment-type", paymentType.ToString() );
          // card-id and address-details are sent only when given.
          if( bankCard != null )
            writer.WriteAttributeString( "card-id", bankCard.BankCardId.ToString() );
          if( addressDetails != null )
            writer.WriteAttributeString( "address-details", addressDetails );
          // Each answer becomes an answer element, with the question as an attribute and the typed
          // text as content.
          foreach( KeyValuePair<String, String> pair in answers )
          {
            writer.WriteStartElement( "answer" );
            writer.WriteAttributeString( "question", pair.Key );
            writer.WriteString( pair.Value );
            writer.WriteEndElement();
          }
        } );

        if( paymentType == DOEngine.PaymentTypes.AndroidPay )
        {
          PaymentProcessingModel payment = LpBackend.Instance.PaymentProcessingModel;
          payment.Amount = decimal.Parse( total, CultureInfo.InvariantCulture );
          // The sender keeps this answer's order id. It runs when
          // PaymentProcessingModel.ProceedWithAppleOrAndroidPay is called with the wallet's token.
          payment.TokenSender = token => SendWalletToken( (String)answer.Attribute( "order-id" ), token );
          LpBackend.Instance.Frontend.LoadFullWallet();
        }
        // The status is shown for every payment type, for Android Pay even before the token is
        // sent.
        ShowStatus( answer );
      }
      catch( Exception ex )
      {
        // Any failure, including a missing order-id in the answer, is only logged, and the
        // caller's await completes normally.
        LpLogger.LOG_E( "Error at sending order", ex );
      }
    }

    private async System.Threading.Tasks.Task SendWalletToken( String orderId, String token )
    {
      try
      {
        // The server's answer to the token is shown as the order's status as well.
        ShowStatus( await LpBackend.SendRequest( "wallet-token", writer =>
        {
          writer.WriteAttributeString( "order-id", orderId );
          writer.WriteAttributeString( "token", token );
        } ) );
      }
      catch( Exception ex )
      {
        LpLogger.LOG_E( "Error at sending wallet token", ex );
      }
    }

    private static void ShowStatus( XElement answer )
    {
      // A missing order-id makes the long cast throw; a missing status gives null.
      LpBackend.Instance.Frontend.ShowOrderStatus( (long)answer.Attribute( "order-id" ), (String)answer.Attribute( "status" ) );
    }

    public async System.Threading.Tasks.Task GetBankCardsList( Action<List<BankCard>> callback )
    {
      try
      {
        XElement answer = await LpBackend.SendRequest( "bank-cards", writer => { } );
        // Each card element needs an integer id attribute; a missing mask becomes null. If
        // anything fails, the callback is not called at all.
        callback( answer.Elements( "card" ).Select( card => new BankCard { BankCardId = (int)card.Attribute( "id" ), CardMask = (String)card.Attribute( "mask" ) } ).ToList() );
      }
      catch( Exception ex )
      {
        LpLogger.LOG_E( "Error at loading bank cards", ex );
      }
    }
  }
}

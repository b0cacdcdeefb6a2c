/*
 * Digital-ordering data: the engine's current order, how it is served, and the zone settings the
 * order reads for tax, tips, hours, preparation time, order days and form questions.
 */
using System;
using System.Collections.Generic;

namespace TorriDor.Modules.DigitalOrdering
{
  public class DOEngine
  {
    public enum PaymentTypes
    {
      InApp,
      AndroidPay
    }

    /// <summary>
    /// Null until set; the checkout form treats null as having no questions.
    /// </summary>
    public DOOrder CurrentOrder { get; set; }
  }

  /// <summary>
  /// How the order is served.
  /// </summary>
  public class DOProcess
  {
    public enum Types
    {
      Delivery,
      TakeOut,
      EatIn
    }

    public Types Type { get; set; }
  }

  /// <summary>
  /// The venue's settings for ordering.
  /// </summary>
  public class DOZone
  {
    public List<int> Tips { get; set; }
    public int DefaultTip { get; set; }
    public decimal TaxPercent { get; set; }
    public List<DOEngine.PaymentTypes> PaymentTypes { get; set; }
    public TimeSpan OpenTime { get; set; }
    public TimeSpan CloseTime { get; set; }
    public int PreparationMinutes { get; set; }
    public int OrderDays { get; set; }
    public List<String> Questions { get; set; }
  }
}

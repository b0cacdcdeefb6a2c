/*
 * Drives the checkout activity through the device replacement and reads results from the "screen"
 * dump and from the orders the server replacement records. Open starts the server replacement with
 * the given saved card numbers, creates the application and installs the fixed order from
 * OrderingTests.Order. Only then does it start the activity. WaitFor polls the dump until a text
 * appears or disappears and returns it for further assertions.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Wallet;
using Frontend;
using Frontend.Activities.DigitalOrdering;
using Replacement;
using TorriDor;
using TorriDor.Modules.DigitalOrdering;
using Xunit;

namespace Tests
{
    public class CheckoutTests
    {
        private static ServerReplacement Open(params string[] cards)
        {
            var server = TestServer.Start(cards);
            new MainApplication().OnCreate();
            LpBackend.Instance.DOEngine.CurrentOrder = OrderingTests.Order();
            Device.Start(new DigitalOrderingCheckoutActivity());
            return server;
        }

        /// <summary>
        /// Polls at most 100 times, 50 ms apart, so it gives up after about five seconds. With
        /// shown false it waits for the text to vanish. The failure message carries the whole dump,
        /// so a failure shows what was on screen.
        /// </summary>
        private static string WaitFor(string text, bool shown = true)
        {
            var screen = Device.Run("screen");
            for (var i = 0; i < 100 && screen.Contains(text) != shown; i++, screen = Device.Run("screen"))
                Thread.Sleep(50);
            Assert.True(screen.Contains(text) == shown, text + "\n" + screen);
            return screen;
        }

        [Fact]
        public void CheckoutShowsSumsMovesTheTipAndPaysWithASavedCard()
        {
            // The single saved card makes its number the first payment option. The sums follow
            // from the order: 8% of 40.00 is 3.20, the default 15% tip is 6.00, and the total is
            // 40.00 + 3.20 + 6.00 = 49.20.
            var server = Open("4111111111111111");
            var screen = WaitFor("option_value: 4111111111111111");
            Assert.All(new[] { "Title: Checkout", "CheckoutSubtotal: 40.00", "CheckoutTax: 3.20", "CheckoutTipValue: 6.00", "CheckoutTotal: 49.20" },
                line => Assert.Contains(line, screen));
            Device.Run("tap CheckoutTipPlus");
            Device.Run("tap CheckoutTipPlus");
            // After two taps on plus the tip reads 20%, which is 8.00 of 40.00, so the total and
            // the pay button both show 51.20.
            Assert.Contains("CheckoutTotalPercent: 20%\nCheckoutTipPlus: +\nCheckoutTipValue: 8.00\nCheckoutTotalLabel: Total\nCheckoutTotal: 51.20", WaitFor("orderDigitalDetailsButton: Pay 51.20"));
            Device.Run("tap CheckoutTipMinus");
            Device.Run("tap CheckoutTipMinus");
            Device.Run("tap CheckoutTipMinus");
            WaitFor("CheckoutTotalPercent: 10%");

            // The pay button is tapped twice, yet Single requires exactly one recorded order. At a
            // 10% tip the order carries tip 10 and total 40.00 + 3.20 + 4.00 = 47.20, paid with
            // saved card 1.
            Device.Run("tap orderDigitalDetailsButton");
            Device.Run("tap orderDigitalDetailsButton");
            WaitFor("OrderStatus: Order 1: paid");
            Assert.Equal(("1", "10", "47.20"), ((string)server.Orders.Single().Attribute("card-id"), (string)server.Orders[0].Attribute("tip"), (string)server.Orders[0].Attribute("total")));

            // Delivery offers the times of the date chosen: a later day opens at midnight, today no earlier than ASAP.
            var order = LpBackend.Instance.DOEngine.CurrentOrder;
            (order.Process.Type, order.CurrentZone.OpenTime) = (DOProcess.Types.Delivery, TimeSpan.Zero);
            // The activity is started again so that the delivery type and the midnight opening
            // time just set on the current order are shown.
            Device.Start(new DigitalOrderingCheckoutActivity());
            Device.Run("select DODateSpinnerContainer 1");
            WaitFor("DOTimeSpinnerContainer: 00:00 [00:00 | 00:15");
        }

        [Fact]
        public void DeletingACardRedrawsTheList()
        {
            Open("4111111111111111", "5500000000000004");
            // With two saved cards the second one, the Mastercard, is the checked option, while
            // the Visa is still listed above it.
            Assert.Contains("cardIcon: CardIcons_visa", WaitFor("selector: (checked)\ncardIcon: CardIcons_mastercard"));
            // Deleting row 0 removes the Visa. The redrawn list must drop its number and still end
            // with the new-card option.
            Device.Run("tap PaymentOptionTrashcanIcon 0");
            Assert.Contains("cardIcon: CardIcons_new\noption_value: Another card", WaitFor("4111111111111111", false));
        }

        [Fact]
        public void AndroidPayPaysWithTheWalletToken()
        {
            // With no saved cards, paying through BuyButton must record an AndroidPay order whose
            // token starts with tok_.
            var server = Open();
            WaitFor("BuyButton");
            Device.Run("tap BuyButton");
            WaitFor("OrderStatus: Order 1: paid");
            Assert.Equal("AndroidPay", (string)server.Orders.Single().Attribute("payment-type"));
            Assert.StartsWith("tok_", (string)server.Orders[0].Attribute("token"));

            // The mode is reset before waiting, so the hidden button shows that the availability
            // check ran while Open started the activity.
            GoogleApiAvailability.Mode = "missing";
            Open();
            GoogleApiAvailability.Mode = null;
            WaitFor("BuyButton", false);

            // Without a current order the activity must also leave BuyButton hidden.
            LpBackend.Instance.DOEngine.CurrentOrder = null;
            Device.Start(new DigitalOrderingCheckoutActivity());
            WaitFor("BuyButton", false);
        }

        [Fact]
        public void BadWalletTokenShowsSorry()
        {
            Open();
            var activity = Device.Current;
            var wallet = new Intent().PutExtra(WalletConstants.ExtraFullWallet, new FullWallet { PaymentMethodToken = new PaymentMethodToken { Token = "not a token" } });
            // OnActivityResult is not public, so it is invoked by reflection on the UI thread,
            // with request code 2000, Result.Ok and a wallet whose token cannot be used.
            activity.RunOnUiThread(() => typeof(DigitalOrderingCheckoutActivity).GetMethod("OnActivityResult", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(activity, new object[] { 2000, Result.Ok, wallet }));
            WaitFor("Popup: Sorry, this function is unavailable");
        }

        [Fact]
        public void StatusArrivingWhileStoppedShowsOnceOnStart()
        {
            Open();
            Device.Run("stop");
            // A status sent while the activity is stopped must not be shown until the next start.
            LpBackend.Instance.Frontend.ShowOrderStatus(7, "paid");
            WaitFor("Order 7", false);
            Device.Run("start");
            Device.Run("stop");
            Device.Run("start");
            // Two start cycles must still leave exactly one "Order 7" line, so the pending status
            // is shown only once.
            Assert.Single(Regex.Matches(WaitFor("OrderStatus: Order 7: paid"), "Order 7"));
        }
    }
}

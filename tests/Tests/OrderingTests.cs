/*
 * Tests the order arithmetic, date and time choices, payment and saved-card handling without any
 * activity. The class is its own IFrontend and logs every popup, status, wallet request and
 * content update into _shown, so assertions can read what the backend reported. Order builds the
 * fixed take-out order that CheckoutTests also uses. It has a subtotal of 40.00, 8% tax, tips of
 * 10, 15 and 20 with 15 as the default, hours from 9:00 to 22:00 and one "Table" question.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BackendLibrary;
using BackendLibrary.Backend.PaymentProcessing.Internal;
using TorriDor;
using TorriDor.Modules.DigitalOrdering;
using Xunit;

namespace Tests
{
    public class OrderingTests : IFrontend
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this log starts empty in every test.
        /// </summary>
        private readonly List<string> _shown = new();
        /// <summary>
        /// Computed once as yyyy-MM-dd. A later day is used so that the times follow the zone hours
        /// rather than the earliest time allowed today.
        /// </summary>
        private static readonly string Tomorrow = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");

        void IFrontend.ShowPopup(string message) => _shown.Add(message);
        void IFrontend.ShowOrderStatus(long orderId, string status) => _shown.Add(orderId + " " + status);
        void IFrontend.LoadFullWallet() => _shown.Add("wallet");
        void IFrontend.OnContentUpdated(int updateType) => _shown.Add("update " + updateType);

        /// <summary>
        /// Tax and tips can be overridden. A null tips list falls back to 10, 15 and 20.
        /// </summary>
        public static DOOrder Order(decimal tax = 8, List<int> tips = null) =>
            new(new DOZone
            {
                Tips = tips ?? new List<int> { 10, 15, 20 }, DefaultTip = 15, TaxPercent = tax,
                PaymentTypes = new() { DOEngine.PaymentTypes.InApp, DOEngine.PaymentTypes.AndroidPay },
                OpenTime = TimeSpan.FromHours(9), CloseTime = TimeSpan.FromHours(22), PreparationMinutes = 20, OrderDays = 3,
                Questions = new() { "Table" }
            }, new DOProcess { Type = DOProcess.Types.TakeOut }, "1 Main Street", 40.00m);

        [Fact]
        public void SumsFollowTaxAndTipPercents()
        {
            var order = Order();
            Assert.Equal(new[] { "40.00", "3.20", "6.00", "49.20" }, new[] { order.GetSubtotalSum(), order.GetTaxSum(), order.GetTipSum(15), order.GetTotalSum(15) });
            Assert.Equal("Pay 49.20", order.PaymentButtonName());
            // With tax and tips there are four checkout fields. With zero tax and an empty tip
            // list, only Subtotal and Total remain.
            Assert.Equal(4, order.GetCheckoutStructure().Count);
            Assert.Equal(new[] { DOOrder.CheckoutFieldType.Subtotal, DOOrder.CheckoutFieldType.Total }, Order(tax: 0, tips: new()).GetCheckoutStructure());
        }

        [Fact]
        public async Task TimesFollowTheZoneHours()
        {
            var order = Order();
            Assert.Contains(Tomorrow, order.GetDateControlValues(out _).Keys);
            // Tomorrow's times run from the 9:00 opening in 15-minute steps up to the 22:00
            // closing. A time before opening (03:00) or after closing (22:30) is refused.
            var times = order.GetTimeControlValues(Tomorrow, out var first);
            Assert.Equal(("09:00", "09:15", "22:00"), (first, times[1], times.Last()));
            await order.SetDate(Tomorrow);
            Assert.False(await order.SetTime("03:00"));
            Assert.True(await order.SetTime("12:30"));
            Assert.False(await order.SetTime("22:30"));
        }

        [Fact]
        public async Task PayChargesASavedCardOrLeavesTheOrderWaiting()
        {
            var server = TestServer.Start("4111111111111111");
            // The new backend becomes LpBackend.Instance with this class as its frontend, so order
            // statuses arrive in _shown.
            new LpBackend(this);
            var order = Order();
            // The first payment uses saved card 1 and answers the Table question with 5. The
            // second has no card and only address details, so it stays waiting for payment. The
            // server replacement numbers these orders 1 and 2.
            await order.Pay(Tomorrow, "12:30", DOEngine.PaymentTypes.InApp, new() { ["Table"] = "5" }, new BankCard { BankCardId = 1 }, null);
            await order.Pay(Tomorrow, "13:00", DOEngine.PaymentTypes.InApp, new(), null, "2nd floor");

            Assert.Equal(new[] { "1", Tomorrow, "12:30", "paid", "5" },
                new[] { "card-id", "date", "time", "status" }.Select(a => (string)server.Orders[0].Attribute(a)).Append(server.Orders[0].Element("answer").Value));
            Assert.Equal(("waiting for payment", "2nd floor"), ((string)server.Orders[1].Attribute("status"), (string)server.Orders[1].Attribute("address-details")));
            Assert.Equal(new[] { "1 paid", "2 waiting for payment" }, _shown);
            server.Stop();
        }

        [Fact]
        public async Task DeletedCardLeavesTheList()
        {
            var server = TestServer.Start("4111111111111111", "5500000000000004");
            new LpBackend(this);
            List<BankCard> cards = null;
            // The card list is delivered through the callback, so it is fetched again after the
            // deletion to see the remaining card.
            await Order().GetBankCardsList(c => cards = c);
            await LpBackend.Instance.OnClickedDeleteBankCardButton(cards[0]);
            await Order().GetBankCardsList(c => cards = c);

            Assert.Equal("5500000000000004", cards.Single().CardMask);
            // Deleting a card must produce exactly one content update, of type 120, and nothing
            // else.
            Assert.Equal("update 120", _shown.Single());
            server.Stop();
        }

        [Fact]
        public void CardTypesFollowTheLeadingDigits()
        {
            // Each mask differs only in its leading digits, which decide the type. A prefix of
            // 9999 matches no known type and gives Unknown.
            var masks = new Dictionary<string, ProductBankCard.Types>
            {
                ["4111********1111"] = ProductBankCard.Types.Visa, ["2221********0000"] = ProductBankCard.Types.MasterCard,
                ["5500********0004"] = ProductBankCard.Types.MasterCard, ["6759********0000"] = ProductBankCard.Types.Maestro,
                ["3782********0005"] = ProductBankCard.Types.AmericanExpress, ["3056********5904"] = ProductBankCard.Types.DinersClub,
                ["6011********1117"] = ProductBankCard.Types.DiscoverCard, ["6360********0000"] = ProductBankCard.Types.InterPayment,
                ["9999********0000"] = ProductBankCard.Types.Unknown
            };
            Assert.All(masks, m => Assert.Equal(m.Value, LpBackendUtils.GetCardType(m.Key)));
        }
    }
}

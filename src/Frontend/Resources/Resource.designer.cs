namespace Frontend
{
    // Resource ids of the app's layouts, views and drawables.
    public partial class Resource
    {
        public static class Drawable
        {
            public const int checkout_total_bottom = 0x7f020000;
            public const int CardIcons_visa = 0x7f020001;
            public const int CardIcons_mastercard = 0x7f020002;
            public const int CardIcons_maestro = 0x7f020003;
            public const int CardIcons_amex = 0x7f020004;
            public const int CardIcons_diners = 0x7f020005;
            public const int CardIcons_discover = 0x7f020006;
            public const int CardIcons_interpayment = 0x7f020007;
            public const int CardIcons_new = 0x7f020008;
        }

        public static class Id
        {
            public const int LayoutSubtotal = 0x7f0a0000;
            public const int LayoutTax = 0x7f0a0001;
            public const int LayoutTip = 0x7f0a0002;
            public const int LayoutTotal = 0x7f0a0003;
            public const int orderDigitalDetailsButton = 0x7f0a0004;
            public const int CheckoutTotal = 0x7f0a0005;
            public const int CheckoutSubtotalLabel = 0x7f0a0006;
            public const int CheckoutSubtotal = 0x7f0a0007;
            public const int CheckoutTaxLabel = 0x7f0a0008;
            public const int CheckoutTax = 0x7f0a0009;
            public const int CheckoutTipLabel = 0x7f0a000a;
            public const int CheckoutTipValue = 0x7f0a000b;
            public const int CheckoutTotalPercent = 0x7f0a000c;
            public const int CheckoutTipMinus = 0x7f0a000d;
            public const int CheckoutTipPlus = 0x7f0a000e;
            public const int CheckoutTotalLabel = 0x7f0a000f;
            public const int CheckoutTotalContainerBottom = 0x7f0a0010;
            public const int CheckoutAddressLayout = 0x7f0a0011;
            public const int CheckoutAddress = 0x7f0a0012;
            public const int CheckoutAddressDetailsLayout = 0x7f0a0013;
            public const int CheckoutAddressDetails = 0x7f0a0014;
            public const int CheckoutTimeLabel = 0x7f0a0015;
            public const int CheckoutTimeIntervalSpinner = 0x7f0a0016;
            public const int DODateSpinnerContainer = 0x7f0a0017;
            public const int DOTimeSpinnerContainer = 0x7f0a0018;
            public const int CheckoutTimeInput = 0x7f0a0019;
            public const int CheckoutTimeVendorSpinnerContainer = 0x7f0a001a;
            public const int CheckoutFormFragmentContainer = 0x7f0a001b;
            public const int CheckoutCardsLabel = 0x7f0a001c;
            public const int CheckoutFormErrorMessageLabel = 0x7f0a001d;
            public const int CheckoutBottomButton = 0x7f0a001e;
            public const int tag_Lp_bank_card_id = 0x7f0a001f;
            public const int CheckoutInnerContainer = 0x7f0a0020;
            public const int CheckoutPayByAndroidPay = 0x7f0a0021;
            public const int CheckoutCards = 0x7f0a0022;
            public const int option_value = 0x7f0a0023;
            public const int PaymentOptionTrashcanIcon = 0x7f0a0024;
            public const int cardIcon = 0x7f0a0025;
            public const int selector = 0x7f0a0026;
            public const int PaymentOptionLastName = 0x7f0a0027;
        }

        public static class Layout
        {
            public const int DigitalOrderingCheckout = 0x7f030000;
            public const int PaymentOption = 0x7f030001;
            public const int SimpleSpinnerItem = 0x7f030002;
        }
    }
}

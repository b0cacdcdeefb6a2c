/*
 * Runs the checkout screen for the digital order held by
 * `LpBackend.Instance.DOEngine.CurrentOrder`. `OnCreate` shows only the price rows that the
 * order's checkout structure lists and lets the tip step through the zone's tip list. It fills the
 * date and time controls: delivery uses a time spinner refilled per date, and every other process
 * type offers ASAP or a custom time, with a picker and a one-minute timer that refreshes the ASAP
 * time. It also adds the question form and the saved-card list, and wires the bottom button to
 * read all of these and call `Pay` with the in-app payment type. When the zone allows Android Pay,
 * `SetupAndroidPay` places a wallet buy button, and `OnActivityResult` turns the masked or full
 * wallet results into a payment. `PostponeOrderStatusFragment` stores arguments that `OnStart`
 * later shows as the order status fragment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Wallet;
using Android.Gms.Wallet.Fragment;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using BackendLibrary;
using BackendLibrary.Backend.EngineFolder;
using BackendLibrary.Backend.PaymentProcessing.Internal;
using BackendLibrary.Backend.Utils.Messages;
using BackendLibrary.LogFolder;
using BackendLibrary.Utils.i18n;
using Frontend.Customviews;
using Frontend.Fragments;
using Frontend.Helpers;
using TorriDor;
using TorriDor.Modules.DigitalOrdering;
using Stripe;

namespace Frontend.Activities.DigitalOrdering
{
    /// <summary>
    /// Single-top portrait activity. It implements the Google API client callbacks so that it can
    /// register itself when `SetupAndroidPay` builds the client, and it implements the
    /// status-fragment interface through `PostponeOrderStatusFragment`.
    /// </summary>
    [Activity(Theme = "@style/SyveTorTheme", LaunchMode = LaunchMode.SingleTop, ScreenOrientation =
        ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
    public class DigitalOrderingCheckoutActivity :
        BaseActivity,
        GoogleApiClient.IConnectionCallbacks,
        GoogleApiClient.IOnConnectionFailedListener,
        IDigitalOrderingStatusFragmentSupported
    {
        private TextView _currentDateTimePickerView;
        private ViewGroup _formContainer;
        /// <summary>
        /// Latest card list delivered to `UpdateAndShowBankCards`. It stays null until that
        /// callback has run, which is why the pay handler reads it through a null-conditional.
        /// </summary>
        private List<BankCard> _bankCards;
        /// <summary>
        /// Radio group of payment rows. Each row carries its card id as a tag, and the trailing
        /// new-card row carries -1.
        /// </summary>
        private CustomRadioGroup _paymentOptionsContainer;
        /// <summary>
        /// Set when the masked wallet result comes back OK and cleared after a successful full
        /// wallet result. `LoadFullWallet` refuses to run while it is null.
        /// </summary>
        private MaskedWallet _maskedWallet;
        private TextView _addressDetailsInput;
        /// <summary>
        /// Question form shown under the time controls; both pay paths hand its answers to `Pay`.
        /// </summary>
        private NativeFormFragment _formFragment;
        /// <summary>
        /// Elapses each minute, but it only has a handler in the non-delivery branch of `OnCreate`.
        /// Both pay paths stop it, and a failed in-app payment restarts it.
        /// </summary>
        private Timer _timer;
        private Spinner _dateSpinner;
        private Spinner _timeSpinner;
        private EditText _timeInput;
        /// <summary>
        /// Arguments kept by `PostponeOrderStatusFragment` until the next `OnStart` shows them.
        /// </summary>
        private Bundle _postponedStatusFragmentArguments;
        /// <summary>
        /// The publishable key, the gateway name and the version below go into the payment gateway
        /// tokenization parameters of the masked wallet request.
        /// </summary>
        private const string STRIPE_PUBLISHABLE_KEY = "YOUR_STRIPE_PUBLISHABLE_KEY";
        private const string PAYMENT_GATEWAY = "stripe";
        private const string STRIPE_VERSION = "1.15.1";
        /// <summary>
        /// Stays null unless `SetupAndroidPay` passes the Play services check, so `OnStart` and
        /// `OnStop` call it through null-conditionals.
        /// </summary>
        private GoogleApiClient mGoogleApiClient;
        /// <summary>
        /// The same value is given to both the wallet API options and the wallet fragment options.
        /// </summary>
        private const int EnvironmentType = 1;
        /// <summary>
        /// Request codes that `OnActivityResult` uses to tell the full wallet result from the
        /// masked wallet result. The masked one is registered with the wallet fragment in
        /// `SetupAndroidPay`.
        /// </summary>
        private const int LOAD_FULL_WALLET_REQ_CODE = 2000;
        private const int LOAD_MASKED_WALLET_REQ_CODE = 131572;
        /// <summary>
        /// Currency used by both the masked wallet request and the full wallet cart.
        /// </summary>
        private const string CURRENCY_CODE = "USD";

        #region Lifecycle

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.DigitalOrderingCheckout);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.Title = I18N.CHECKOUT_HEADER;
            
            // All four price rows start hidden, and the loop below reveals only the ones in
            // `GetCheckoutStructure`, so with no current order none of them is shown.
            var layoutSubtotal = FindViewById(Resource.Id.LayoutSubtotal);
            var layoutTax = FindViewById(Resource.Id.LayoutTax);
            var layoutTip = FindViewById(Resource.Id.LayoutTip);
            var layoutTotal = FindViewById(Resource.Id.LayoutTotal);

            layoutSubtotal.Visibility = ViewStates.Gone;
            layoutTip.Visibility = ViewStates.Gone;
            layoutTax.Visibility = ViewStates.Gone;
            layoutTotal.Visibility = ViewStates.Gone;

            // May be null. Every handler below captures this instance, so they keep working on the
            // order that existed when the screen was created, not on any later `CurrentOrder`.
            var order = LpBackend.Instance.DOEngine.CurrentOrder;
            var payButtonText = FindViewById<TextView>(Resource.Id.orderDigitalDetailsButton);
            var totalText = FindViewById<TextView>(Resource.Id.CheckoutTotal);
            if (order != null)
            {
                foreach (var fieldType in order.GetCheckoutStructure())
                {
                    switch (fieldType)
                    {
                        case DOOrder.CheckoutFieldType.Subtotal:
                            layoutSubtotal.Visibility = ViewStates.Visible;
                            FindViewById<TextView>(Resource.Id.CheckoutSubtotalLabel).Text = I18N.DO_SUBTOTAL;
                            FindViewById<TextView>(Resource.Id.CheckoutSubtotal).Text = order?.GetSubtotalSum();

                            break;
                        case DOOrder.CheckoutFieldType.Tax:
                            layoutTax.Visibility = ViewStates.Visible;
                            FindViewById<TextView>(Resource.Id.CheckoutTaxLabel).Text = I18N.DO_TAX;
                            FindViewById<TextView>(Resource.Id.CheckoutTax).Text = order.GetTaxSum();

                            break;
                        case DOOrder.CheckoutFieldType.Tip:
                            layoutTip.Visibility = ViewStates.Visible;

                            FindViewById<TextView>(Resource.Id.CheckoutTipLabel).Text =
                                I18N.DO_TIP;
                            var valueView = FindViewById<TextView>(Resource.Id.CheckoutTipValue);
                            var percentView = FindViewById<TextView>(Resource.Id.CheckoutTotalPercent);
                            
                            // Position of the zone's default tip in `Tips`, shared by both click
                            // handlers so that it follows the current step. For example, with
                            // `Tips` [10, 15, 20] and default 15 the index is 1; plus shows 20%
                            // and a second plus stops. If the default is missing, `FindIndex`
                            // gives -1: minus then does nothing and plus jumps to `Tips[0]`.
                            var valueIndex = order.CurrentZone.Tips.FindIndex(t => t == order.CurrentZone.DefaultTip);

                            // The initial tip text uses `DefaultTip` without assigning
                            // `SelectedTipPercent`. That property is only set when one of the
                            // buttons is pressed.
                            percentView.Text = $"{order.CurrentZone.DefaultTip}%";
                            valueView.Text = $"{order.GetTipSum(order.CurrentZone.DefaultTip)}";
                            var buttonPercentMinus = FindViewById<TextView>(Resource.Id.CheckoutTipMinus);
                            var buttonPercentPlus = FindViewById<TextView>(Resource.Id.CheckoutTipPlus);

                            var iconFontFace = FontsLoader.LoadTypeface(this, "icon_fonts.ttf");
                            buttonPercentMinus.SetTypeface(iconFontFace, TypefaceStyle.Normal);
                            buttonPercentPlus.SetTypeface(iconFontFace, TypefaceStyle.Normal);
                            buttonPercentMinus.Text = "-";
                            buttonPercentPlus.Text = "+";

                            // With an empty tip list both stepper buttons are hidden and the
                            // default tip stays fixed.
                            buttonPercentMinus.Visibility = order.CurrentZone.Tips.Count > 0
                                ? ViewStates.Visible
                                : ViewStates.Gone;
                            buttonPercentPlus.Visibility = order.CurrentZone.Tips.Count > 0
                                ? ViewStates.Visible
                                : ViewStates.Gone;

                            buttonPercentMinus.Click += (sender, args) =>
                            {
                                // Stops at the first entry, so the index never drops below zero.
                                if (valueIndex <= 0)
                                {
                                    return;
                                }

                                var value = order.CurrentZone.Tips[--valueIndex];

                                order.SelectedTipPercent = value;
                                percentView.Text = $"{value}%";
                                valueView.Text = $"{order.GetTipSum(value)}";

                                // The total is recomputed for the new percent, and the pay label
                                // is read again after `SelectedTipPercent` has been set on the
                                // order.
                                totalText.Text = $"{order.GetTotalSum(value)}";
                                payButtonText.Text = order.PaymentButtonName();
                            };

                            buttonPercentPlus.Click += (sender, args) =>
                            {
                                // Stops at the last entry, so `Tips[++valueIndex]` never runs past
                                // the end.
                                if (valueIndex >= order.CurrentZone.Tips.Count - 1)
                                {
                                    return;
                                }

                                var value = order.CurrentZone.Tips[++valueIndex];

                                order.SelectedTipPercent = value;
                                percentView.Text = $"{value}%";
                                valueView.Text = order.GetTipSum(value);

                                totalText.Text = $"{order.GetTotalSum(value)}";
                                payButtonText.Text = order.PaymentButtonName();
                            };

                            break;
                        case DOOrder.CheckoutFieldType.Total:
                            layoutTotal.Visibility = ViewStates.Visible;
                            
                            FindViewById<TextView>(Resource.Id.CheckoutTotalLabel).Text = I18N.DO_TOTAL;    
                            // The first total uses the default tip, matching the tip row filled
                            // above.
                            totalText.Text = $"{order?.GetTotalSum(order.CurrentZone.DefaultTip)}";

                            break;
                    }
                }
            }

            // Repeats the bitmap horizontally so the bottom edge pattern spans the whole width.
            var pattern = Resources.GetDrawable(Resource.Drawable.checkout_total_bottom) as BitmapDrawable;
            pattern.TileModeX = Shader.TileMode.Repeat;
            FindViewById<ImageView>(Resource.Id.CheckoutTotalContainerBottom).SetImageDrawable(pattern);

            
            
            var textInputLayout = FindViewById<TextInputLayout>(Resource.Id.CheckoutAddressLayout);
            var addressInput = FindViewById<TextView>(Resource.Id.CheckoutAddress);
            var addressContainer = FindViewById<TextInputLayout>(Resource.Id.CheckoutAddressDetailsLayout);
            _addressDetailsInput = FindViewById<TextView>(Resource.Id.CheckoutAddressDetails);
            // The address details field is visible only for delivery. Both pay paths still read
            // it, turning empty text into null.
            addressContainer.Visibility = order?.Process.Type == DOProcess.Types.Delivery
                ? ViewStates.Visible
                : ViewStates.Gone;
            
            addressInput.Text = $"{order?.Address}";
                        
            var timeLabel = FindViewById<TextView>(Resource.Id.CheckoutTimeLabel);
            var timeIntervalSpinner = FindViewById<Spinner>(Resource.Id.CheckoutTimeIntervalSpinner);
            _dateSpinner = FindViewById<Spinner>(Resource.Id.DODateSpinnerContainer);
            // 1. Date spinner
            var currentDate= "";
            // The date entries are the keys of `GetDateControlValues`. Without an order the list
            // is empty.
            var datesItemList = order?
                .GetDateControlValues(out currentDate)
                .Select(dictItem => dictItem.Key)
                .ToList() ?? new List<string>();
            var dateAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem,datesItemList);
            
            // Picks the drop-down row layout by SDK level; the same choice is repeated for the
            // time and interval adapters.
            dateAdapter.SetDropDownViewResource(Build.VERSION.SdkInt >= BuildVersionCodes.IceCreamSandwich
                ? Android.Resource.Layout.SimpleSpinnerDropDownItem
                : Resource.Layout.SimpleSpinnerItem);

            _dateSpinner.Adapter = dateAdapter;           
            
            // 2. Time container/input settings
            _timeSpinner = FindViewById<Spinner>(Resource.Id.DOTimeSpinnerContainer);
            _timeInput = FindViewById<EditText>(Resource.Id.CheckoutTimeInput);
            // Created in every mode, so the later `Stop`, `Start` and `Dispose` calls always find
            // an instance, even in delivery mode where it has no handler.
            _timer = new Timer(60000); // One minute
            
            // Delivery shows only the time spinner. Every other process type shows the ASAP/later
            // spinner together with the tappable time field.
            if (order?.Process.Type == DOProcess.Types.Delivery)
            {
                timeLabel.Text = 
                    I18N.CHECKOUT_DELIVERY_TIME;
                var selectedTime = ""; // not used
                // Delivery times depend on the selected date, which at this point is the date
                // spinner's initial selection. Choosing another date rebuilds the list below.
                var timeValues = order.GetTimeControlValues(_dateSpinner.SelectedItem.ToString(), out selectedTime);
                timeIntervalSpinner.Visibility = ViewStates.Gone;
                _timeInput.Visibility = ViewStates.Gone;
                _timeSpinner.Visibility = ViewStates.Visible;
                var timeAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem,
                    timeValues);
                timeAdapter.SetDropDownViewResource(Build.VERSION.SdkInt >= BuildVersionCodes.IceCreamSandwich
                    ? Android.Resource.Layout.SimpleSpinnerDropDownItem
                    : Resource.Layout.SimpleSpinnerItem);

                _timeSpinner.Adapter = timeAdapter;
                // Clearing and refilling the same adapter that is attached to `_timeSpinner` makes
                // the time spinner show the slots for the newly chosen date.
                _dateSpinner.ItemSelected += (sender, args) =>
                {
                    timeAdapter.Clear();
                    timeAdapter.AddAll(order.GetTimeControlValues(_dateSpinner.SelectedItem.ToString(), out selectedTime));
                };
            }
            else
            {
                timeLabel.Text = I18N.CHECKOUT_PICKUP_TIME;

                timeIntervalSpinner.Visibility = ViewStates.Visible;
                _timeInput.Visibility = ViewStates.Visible;
                // With no input type the field opens no keyboard, and the time can only be changed
                // through the picker.
                _timeInput.InputType = InputTypes.Null;
                
                _timeSpinner.Visibility = ViewStates.Gone;
                
                // Position 0 is ASAP with its time and position 1 is a later time. The selection
                // handler and the timer's replacement of item 0 both depend on this order.
                var intervalOptions = new List<string>()
                {
                    I18N.ORDERING_TIME_ASAP(order == null
                        ? LpDateTime.Now
                        : order.AsapTime),
                    I18N.ORDERING_TIME_LATER
                };
            
                var intervalAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem,
                    intervalOptions);
                intervalAdapter.SetDropDownViewResource(Build.VERSION.SdkInt >= BuildVersionCodes.IceCreamSandwich
                    ? Android.Resource.Layout.SimpleSpinnerDropDownItem
                    : Resource.Layout.SimpleSpinnerItem);

                timeIntervalSpinner.Adapter = intervalAdapter;
                // Records the choice as `CompleteOrderType`, which the timer reads, and shows the
                // vendor spinner container only for a custom time.
                timeIntervalSpinner.ItemSelected += (sender, args) =>
                {
                    var spinnerContainer = FindViewById(Resource.Id.CheckoutTimeVendorSpinnerContainer);

                    if (args.Position == 0) // ASAP
                    {
                        order.CompleteOrderType = DOOrder.CompleteOrderTypes.Asap;

                        spinnerContainer.Visibility = ViewStates.Gone;
                    }

                    if (args.Position == 1) // CUSTOM
                    {
                        order.CompleteOrderType = DOOrder.CompleteOrderTypes.Custom;
                        spinnerContainer.Visibility = ViewStates.Visible;
                    }
                };

                // Starts from the order's ASAP time in the culture's short time pattern, the same
                // pattern the picker result is written in.
                _timeInput.Text = order?.AsapTime.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern);
                // Without focus in touch mode, the first tap raises `Click` and opens the picker
                // instead of only focusing the field.
                _timeInput.FocusableInTouchMode = false;
                _timeInput.Click += (sender, args) =>
                {
                    if (order == null)
                    {
                        return;
                    }
                    // A lowercase "h" in the short time pattern means a 12-hour clock, so the
                    // picker opens in 24-hour mode only without it.
                    var is24HoursFormat = !CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("h");
                    
                    // The picker always opens at the ASAP time of day, even after a custom time
                    // has been accepted.
                    var currentTime = order.AsapTime.TimeOfDay;
                    
                    var timeFrom = order.GetDeliveryTimeMin(_dateSpinner.SelectedItem.ToString());
                    var timeTill = order.GetDeliveryTimeMax(_dateSpinner.SelectedItem.ToString());
                    var minHours = 0;
                    var minMinutes = 0;
                    var maxHours = 23;
                    var maxMinutes = 59;

                    var timePicker = AdvancedTimePickerFragment.NewInstance(currentTime.Hours,
                        currentTime.Minutes, is24HoursFormat, 
                        minHours, minMinutes, maxHours, maxMinutes);
                    // Today's date is added only so that the chosen span can be formatted. The
                    // spinner's date is sent with `SetDate` before `SetTime`, and the field
                    // changes only when `SetTime` reports success, so it keeps the last accepted
                    // time.
                    timePicker.ValueSet += async (o, eventArgs) =>
                    {
                        var selectedTime = DateTime.Today.Add(eventArgs.TimeSpanSet);
                        var selectedTimeText = selectedTime.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern);
                        var date = _dateSpinner.SelectedItem.ToString();
                        await order.SetDate(date);
                        var success = await order.SetTime(selectedTimeText);
                        if (success)
                        {
                            _timeInput.Text = selectedTimeText;
                        }
                    };
                    timePicker.ShowFragment();
                };

                // `System.Timers.Timer` raises `Elapsed` on a thread-pool thread, so the view
                // updates are posted to the UI thread.
                _timer.Elapsed += (sender, e) =>
                {
                    RunOnUiThread(() =>
                    {
                        if (order == null)
                        {
                            return;
                        }
                        // we recalculate time only if we are set to "asap" mode
                        if (order.CompleteOrderType == DOOrder.CompleteOrderTypes.Asap)
                        {
                            order.ResetAsapTime();
                            _timeInput.Text = order.AsapTime.ToString(CultureInfo.CurrentCulture.DateTimeFormat
                                .ShortTimePattern);
                            // Removing and reinserting at index 0 replaces the ASAP label with the
                            // new time while keeping it at position 0, where the selection handler
                            // expects ASAP.
                            intervalAdapter.Remove(intervalAdapter.GetItem(0));
                            intervalAdapter.Insert(I18N.ORDERING_TIME_ASAP(order == null
                                ? LpDateTime.Now
                                : order.AsapTime), 0);
                        }
                    });
                };
                // Started only for non-delivery orders, since this is the only branch that
                // attaches a refresh handler.
                _timer.Start();
            }

            // The form's answers are read from this fragment when paying, so it must be attached
            // before the bottom button is used.
            _formFragment = NativeFormFragment.NewInstance(NativeFormFragment.Type
                .DigigitalOrdering);
            SupportFragmentManager.BeginTransaction().Add(Resource.Id.CheckoutFormFragmentContainer,
                _formFragment).Commit();
            
            
            var paymentOptionsLabel = FindViewById<TextView>(Resource.Id.CheckoutCardsLabel);
            paymentOptionsLabel.Text = I18N.ORDERING_PAY_WITH_CARD_HEADER;
            // Fills the card list asynchronously; `OnContentUpdated` calls it again when the
            // bank-card update arrives.
            UpdateAndShowBankCards();
            
            
            // Without an order the button label is empty.
            payButtonText.Text = order == null ? "" : order.PaymentButtonName();

            FindViewById<TextView>(Resource.Id.CheckoutFormErrorMessageLabel).Visibility = ViewStates.Gone;
            
            
            var bottomButton = FindViewById(Resource.Id.CheckoutBottomButton);
            bottomButton.Click += (sender, args) =>
                {
                    PreventViewDoubleClick(bottomButton);
                    
                    // The id stays -1 when no row is checked, and -1 is also the new-card row's
                    // tag. Unless a card in `_bankCards` has that id, the lookup below gives null
                    // and `Pay` receives no saved card.
                    var bankCardId = -1;
                    var checkedContainer = _paymentOptionsContainer.GetCheckedViewContainer();
                    if (checkedContainer != null)
                    {
                        bankCardId = (int) checkedContainer.GetTag(Resource.Id.tag_Lp_bank_card_id);
                    }

                    try
                    {
                        // Stopping the timer keeps the ASAP time in the field from changing while
                        // the payment is in progress.
                        _timer.Stop();
                        var date = _dateSpinner.SelectedItem.ToString();
                        var time = "";
                        // TakeOut and EatIn take the time from the text field, and delivery takes
                        // it from the time spinner. Any other case sends an empty time.
                        if (order?.Process.Type == DOProcess.Types.TakeOut || order?.Process.Type == DOProcess.Types.EatIn)
                        {
                            time = _timeInput.Text;
                        }
                        else if (order?.Process.Type==DOProcess.Types.Delivery && _timeSpinner.SelectedItem != null)
                        {
                            time = _timeSpinner.SelectedItem.ToString();
                        }
                        // In-app payment with the form answers, the checked saved card or null,
                        // and the address details, where empty text becomes null.
                        order?.Pay(date, time, DOEngine.PaymentTypes.InApp,
                            _formFragment.GetAnswers(), _bankCards?.FirstOrDefault(b => b.BankCardId == bankCardId),string.IsNullOrEmpty(_addressDetailsInput.Text) ? null : _addressDetailsInput.Text);
                    }
                    catch (Exception e)
                    {
                        // Any exception from reading the inputs or from Pay is logged and shown,
                        // and the ASAP refresh stopped above runs again.
                        LpLogger.LOG_E($"Tell developer about exception in pay method on {nameof(DigitalOrderingCheckoutActivity)}", e);
                        ApplicationMessage.CreateOkMessage(MessageLogicType.SorryFunctionUnvailable, I18N.SORRY_FUNCTION_UNVAILABLE);
                        _timer.Start();
                    }
                };
            
            // Moves focus to the inner container when the screen opens, so no input field holds
            // focus.
            FindViewById(Resource.Id.CheckoutInnerContainer).RequestFocus();

            
            // Without a current order Android Pay is hidden.
            if (order?.CurrentZone.PaymentTypes.Contains(DOEngine.PaymentTypes.AndroidPay) == true
                && Build.VERSION.SdkInt >= BuildVersionCodes.GingerbreadMr1)
            {
                // Android Pay needs the zone to list it and the SDK level to be at least
                // Gingerbread MR1; otherwise its container is hidden.
                SetupAndroidPay();
            }
            else
            {
                FindViewById(Resource.Id.CheckoutPayByAndroidPay).Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Disposes the ASAP refresh timer, so it stops once the screen is left.
        /// </summary>
        protected override void OnDestroy()
        {
            _timer.Dispose();
            base.OnDestroy();
        }

        /// <summary>
        /// Rebuilds the card list only when the bundle's `UPDATE_TYPE` equals the bank-card update
        /// type. Other updates, or a null bundle, only reach the base class.
        /// </summary>
        protected override void OnContentUpdated(Bundle param = null)
        {
            base.OnContentUpdated(param);

            if (param!=null && param.GetInt("UPDATE_TYPE") == LpBackend.UPDATE_TYPE_BANK_CARDS)
            {
                UpdateAndShowBankCards();
            }
        }
        
        /// <summary>
        /// Looks the radio group up again and asks the current order for its cards. Without a
        /// current order nothing is requested and the existing rows stay as they are.
        /// </summary>
        private void UpdateAndShowBankCards()
        {
            _paymentOptionsContainer = FindViewById<CustomRadioGroup>(Resource.Id.CheckoutCards);
        
            LpBackend.Instance.DOEngine.CurrentOrder?.GetBankCardsList(cards =>
            {
                // The card callback may arrive off the UI thread, so the list is rebuilt inside
                // `RunOnUiThread`. All old rows are removed first, so repeated calls never
                // duplicate rows.
                RunOnUiThread(() => {
                    _bankCards = cards;
                        _paymentOptionsContainer.RemoveAllViews();
                        var iconFontFace =
                             FontsLoader.LoadTypeface(this, "icon_fonts.ttf");
                        foreach (var bankCard in cards)
                        {
                            var cardView = LayoutInflater
                                .From(this)
                                .Inflate(Resource.Layout.PaymentOption, _paymentOptionsContainer,
                                    false) as ViewGroup;

                            cardView.FindViewById<TextView>(Resource.Id.option_value).Text = bankCard.CardMask;
                            var deleteButton =
                                cardView.FindViewById<TextView>(Resource.Id.PaymentOptionTrashcanIcon);
                            deleteButton.SetTypeface(iconFontFace, TypefaceStyle.Normal);
                            deleteButton.Text = "z";
                            // Each delete button captures its own card and hands it to the
                            // backend. The list is redrawn only when a later bank-card update
                            // reaches `OnContentUpdated`.
                            deleteButton.Click += (sender, args) =>
                                LpBackend.Instance.OnClickedDeleteBankCardButton(bankCard);

                            var cardIcon =
                                cardView.FindViewById<ImageView>(Resource.Id.cardIcon);


                            // The brand is derived from the card mask. A brand with no case here
                            // keeps whatever icon the row layout supplies.
                            switch (LpBackendUtils.GetCardType(bankCard.CardMask))
                            {
                                case ProductBankCard.Types.Visa:
                                    cardIcon.SetImageResource(Resource.Drawable.CardIcons_visa);
                                    break;

                                case ProductBankCard.Types.MasterCard:
                                    cardIcon.SetImageResource(Resource.Drawable.CardIcons_mastercard);
                                    break;

                                case ProductBankCard.Types.Maestro:
                                    cardIcon.SetImageResource(Resource.Drawable.CardIcons_maestro);
                                    break;

                                case ProductBankCard.Types.AmericanExpress:
                                    cardIcon.SetImageResource(Resource.Drawable.CardIcons_amex);
                                    break;

                                case ProductBankCard.Types.DinersClub:
                                    cardIcon.SetImageResource(Resource.Drawable.CardIcons_diners);
                                    break;

                                case ProductBankCard.Types.DiscoverCard:
                                    cardIcon.SetImageResource(Resource.Drawable.CardIcons_discover);
                                    break;

                                case ProductBankCard.Types.InterPayment:
                                    cardIcon.SetImageResource(Resource.Drawable.CardIcons_interpayment);
                                    break;
                            }

                            // The bottom button reads this tag from the checked row to find the
                            // card in `_bankCards`.
                            cardView.SetTag(Resource.Id.tag_Lp_bank_card_id, bankCard.BankCardId);

                            _paymentOptionsContainer.AddView(cardView);

                            if (cards.IndexOf(bankCard) == cards.Count-1) // lastIndex
                            {
                                // The most recently listed card is checked by default.
                                cardView.FindViewById<RadioButton>(Resource.Id.selector).Checked = true;
                            }
                        }

                        var newCardView = LayoutInflater
                            .From(this)
                            .Inflate(Resource.Layout.PaymentOption, _paymentOptionsContainer,
                                false) as ViewGroup;

                        // The wording of the trailing row depends on whether any saved cards
                        // exist.
                        if (cards.Count > 0)
                        {
                            newCardView.FindViewById<TextView>(Resource.Id.option_value).Text =
                                I18N.ORDERING_PAY_WITH_ANOTHER_CARD;
                        }

                        else
                        {
                            newCardView.FindViewById<TextView>(Resource.Id.option_value).Text =
                                I18N.PAY_WITH_NEW_CARD;
                        }

                        newCardView.FindViewById<TextView>(Resource.Id.PaymentOptionTrashcanIcon)
                            .Visibility = ViewStates.Gone;
                        // The trailing row hides the delete icon and the name field, since it
                        // stands for a card that does not exist yet.
                        newCardView.FindViewById(Resource.Id.PaymentOptionLastName)
                            .Visibility = ViewStates.Gone;
                        newCardView.FindViewById<ImageView>(Resource.Id.cardIcon).SetImageResource(
                            Resource.Drawable.CardIcons_new);
                        // Tag -1 marks the new-card choice, which the bottom button turns into a
                        // null card.
                        newCardView.SetTag(Resource.Id.tag_Lp_bank_card_id, -1);
                        // The new-card row is checked only when no saved card exists, so exactly
                        // one row starts checked.
                        if (cards.Count == 0)
                        {
                            newCardView.FindViewById<RadioButton>(Resource.Id.selector).Checked = true;
                        }

                        _paymentOptionsContainer.AddView(newCardView);
                });
            });
        }

        /// <summary>
        /// Hides the Android Pay container when Play services are unavailable. Otherwise it builds
        /// and connects the wallet client, then replaces the container with a buy-button wallet
        /// fragment. That fragment carries a masked wallet request that is tokenized through the
        /// payment gateway and priced from `PaymentProcessingModel.Amount`.
        /// </summary>
        private void SetupAndroidPay()
        {
            LpLogger.LOG_D("SetupAndroidPay()");

            var connectionResult = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (connectionResult != ConnectionResult.Success) { 
                LpLogger.LOG_E("Google play services are not available. Connection result: " + connectionResult);
                FindViewById(Resource.Id.CheckoutPayByAndroidPay).Visibility = ViewStates.Gone;
                return;
            }

            var walletOptions = new WalletClass.WalletOptions.Builder()
                .SetEnvironment(EnvironmentType)
                .SetTheme(WalletConstants.ThemeLight)
                .Build();
            mGoogleApiClient = new GoogleApiClient.Builder(this)
                .AddApi(WalletClass.API, walletOptions)
                .AddConnectionCallbacks(this)
                .AddOnConnectionFailedListener(this)
                .Build();
            // Connects right away; on later starts `OnStart` reconnects after the disconnect in
            // `OnStop`.
            mGoogleApiClient?.Connect();

            var buyButtonStyle = new WalletFragmentStyle()
                .SetBuyButtonText(5)
                .SetBuyButtonAppearance(5)
                .SetBuyButtonWidth(ViewGroup.LayoutParams.MatchParent)
                .SetBuyButtonHeight(ViewGroup.LayoutParams.MatchParent);

            var walletFragment = SupportWalletFragment.NewInstance(
                WalletFragmentOptions.NewBuilder()
                    .SetEnvironment(EnvironmentType)
                    .SetMode(WalletFragmentMode.BuyButton)
                    .SetTheme(WalletConstants.ThemeLight)
                    .SetFragmentStyle(buyButtonStyle)
                    .Build());

            // The masked wallet request asks for a gateway token with the publishable key and
            // version above. Its estimated total is the interpolated `Amount`, in `CURRENCY_CODE`.
            var maskedWalletRequest = MaskedWalletRequest.NewBuilder()
                .SetPaymentMethodTokenizationParameters(PaymentMethodTokenizationParameters.NewBuilder()
                    .SetPaymentMethodTokenizationType(WalletConstants.PaymentMethodTokenizationTypePaymentGateway)
                    .AddParameter("gateway", PAYMENT_GATEWAY)
                    .AddParameter("stripe:publishableKey", STRIPE_PUBLISHABLE_KEY)
                    .AddParameter("stripe:version", STRIPE_VERSION)
                    .Build())
                .SetMerchantName("")
                .SetEstimatedTotalPrice($"{LpBackend.Instance.PaymentProcessingModel.Amount}")
                .SetCurrencyCode(CURRENCY_CODE)
                .Build();

            // Registering `LOAD_MASKED_WALLET_REQ_CODE` makes the masked wallet result arrive in
            // `OnActivityResult` under that code.
            var startParams = WalletFragmentInitParams.NewBuilder()
                .SetMaskedWalletRequest(maskedWalletRequest)
                .SetMaskedWalletRequestCode(LOAD_MASKED_WALLET_REQ_CODE)
                .Build();

            walletFragment.Initialize(startParams);

            SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.CheckoutPayByAndroidPay, walletFragment)
                .Commit();
        }

        /// <summary>
        /// Requires a stored masked wallet and logs an error otherwise. The cart total comes from
        /// the same `Amount` as the masked request, the masked wallet's transaction id links the
        /// two requests, and the result returns under `LOAD_FULL_WALLET_REQ_CODE`.
        /// </summary>
        public void LoadFullWallet() {
            LpLogger.LOG_D("LoadFullWallet()");

            if (_maskedWallet == null) {
                LpLogger.LOG_E("Trying to load Full Wallet but Masked Wallet is missing!");
                return;
            }

            var fullWalletRequest = FullWalletRequest.NewBuilder()
                .SetCart(Cart.NewBuilder()
                    .SetCurrencyCode(CURRENCY_CODE)
                    .SetTotalPrice($"{LpBackend.Instance.PaymentProcessingModel.Amount}")
                    .Build())
                .SetGoogleTransactionId(_maskedWallet.GoogleTransactionId)
                .Build();

            WalletClass.Payments.LoadFullWallet(mGoogleApiClient, fullWalletRequest, LOAD_FULL_WALLET_REQ_CODE);
        }

        /// <summary>
        /// Sorts wallet results by request code; any other code goes straight to the base activity.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == LOAD_MASKED_WALLET_REQ_CODE) {
                LpLogger.LOG_I("Masked Wallet callback. Result: " + resultCode);

                if (resultCode == Result.Ok) {
                    // The masked wallet is stored before paying, so `LoadFullWallet` can use its
                    // transaction id later.
                    _maskedWallet = data.GetParcelableExtra(WalletConstants.ExtraMaskedWallet).JavaCast<MaskedWallet>();

                    var order = LpBackend.Instance.DOEngine.CurrentOrder;
                    // As in the in-app path, the timer is stopped and the same date and time rules
                    // select the values sent with the payment.
                    _timer.Stop();

                    var date = _dateSpinner.SelectedItem.ToString();
                    var time = "";
                    if (order?.Process.Type == DOProcess.Types.TakeOut || order?.Process.Type == DOProcess.Types.EatIn)
                    {
                        time = _timeInput.Text;
                    }
                    else if (order?.Process.Type==DOProcess.Types.Delivery && _timeSpinner.SelectedItem != null)
                    {
                        time = _timeSpinner.SelectedItem.ToString();
                    }

                    // Pays with the Android Pay type, no saved card and the address details, where
                    // empty text becomes null.
                    LpBackend.Instance.DOEngine.CurrentOrder.Pay(date, time,DOEngine.PaymentTypes.AndroidPay,
                        _formFragment.GetAnswers(), null, string.IsNullOrEmpty(_addressDetailsInput.Text) ? null : _addressDetailsInput.Text);
                } else {
                    // A cancelled or failed masked wallet result is handed to the base activity.
                    base.OnActivityResult(requestCode, resultCode, data);
                }
            } else if (requestCode == LOAD_FULL_WALLET_REQ_CODE) {
                LpLogger.LOG_I("Full Wallet callback. Result: " + resultCode);

                if (resultCode == Result.Ok) {
                    // The full wallet carries the payment token as JSON, which `Token.FromJson`
                    // parses. A parse exception is logged and leaves the token null.
                    var fullWallet = data.GetParcelableExtra(WalletConstants.ExtraFullWallet).JavaCast<FullWallet>();
                    var tokenJsonString = fullWallet.PaymentMethodToken.Token;

                    LpLogger.LOG_D("Full Wallet json token received");

                    Token token = null;
                    try {
                        LpLogger.LOG_D("Will try to parse token");
                        token = Token.FromJson(tokenJsonString);
                    } catch (Exception e) {
                        LpLogger.LOG_E("Full Wallet json token WAS NOT parsed. Got exception: " + e.Message);
                    }

                    // This logs whether the token was parsed.
                    LpLogger.LOG_D("Got non null parsed token " + (token != null));

                    if (token != null) {
                        // Only the parsed token's id is passed on to the payment processing model.
                        // A null token shows the "function unavailable" message instead.
                        Engine.Instance.PaymentProcessingModel.ProceedWithAppleOrAndroidPay(token.Id);
                    } else {
                        LpLogger.LOG_E("Full Wallet json token WAS NOT parsed.");
                        ApplicationMessage.CreateOkMessage(MessageLogicType.SorryFunctionUnvailable, I18N.SORRY_FUNCTION_UNVAILABLE);
                    }

                    // Cleared only after an OK full wallet result, so a further `LoadFullWallet`
                    // call logs an error until a new masked wallet arrives.
                    _maskedWallet = null;
                }
            } else {
                base.OnActivityResult(requestCode, resultCode, data);
            }
        }

        
        /// <summary>
        /// Keeps the arguments and marks the current screen as checkout; the next `OnStart` shows
        /// the status fragment and switches the screen type to status.
        /// </summary>
        public void PostponeOrderStatusFragment(Bundle postponedStatusFragmentArguments)
        {
            LpLogger.LOG_W("PostponeOrderStatusFragment called!");
            _postponedStatusFragmentArguments = postponedStatusFragmentArguments;
            LpFrontend.CurrentScreenType = ApplicationScreenType.DOCheckoutScreen;
        }

        /// <summary>
        /// Reconnects the wallet client on each start, pairing with the disconnect in OnStop.
        /// The postponed arguments are cleared once shown, so a later start does not show the
        /// status fragment again.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            mGoogleApiClient?.Connect();
            if (_postponedStatusFragmentArguments != null)
            {
                LpLogger.LOG_W("Restoring OrderStatusFragment");
                OrderStatusFragment.NewInstance(_postponedStatusFragmentArguments).ShowFragment();
                _postponedStatusFragmentArguments = null;
                LpFrontend.CurrentScreenType = ApplicationScreenType.DOStatusScreen;
            }
        }

        /// <summary>
        /// Disconnects the wallet client, pairing with the connect in `OnStart`.
        /// </summary>
        protected override void OnStop()
        {
            mGoogleApiClient?.Disconnect();
            base.OnStop();
        }

        /// <summary>
        /// Logs the failure message and shows a popup; Android Pay does not retry from here.
        /// </summary>
        public void OnConnectionFailed(ConnectionResult result) {
            LpLogger.LOG_W("[ANDROID_PAY] OnConnectionFailed:" + result.ErrorMessage);
			LpBackend.Instance.Frontend.ShowPopup("Google Play Services error");
        }

        /// <summary>
        /// Required by the connection callbacks interface; nothing happens on connect or suspend.
        /// </summary>
        public void OnConnected(Bundle connectionHint) {
        }

        public void OnConnectionSuspended(int cause) {
        }
        #endregion
    }
}

// Stand-in for Play services and their wallet: the buy button returns a masked wallet, LoadFullWallet a full
// wallet whose token is a Stripe token's JSON. The switch GoogleApiAvailability.Mode (from PLAY_SERVICES) makes Play
// services "missing" or their connection "failing".
using System;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Gms.Common
{
    public class ConnectionResult
    {
        public const int Success = 0, ServiceMissing = 1;
        public string ErrorMessage { get; init; }
    }

    public class GoogleApiAvailability
    {
        public static string Mode = Environment.GetEnvironmentVariable("PLAY_SERVICES");
        public static GoogleApiAvailability Instance { get; } = new();
        /// <summary>
        /// Decided only by the PLAY_SERVICES variable, not by what is installed on the device as on
        /// Android.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => Mode == "missing" ? ConnectionResult.ServiceMissing : ConnectionResult.Success;
    }
}

namespace Android.Gms.Common.Apis
{
    public class Api { }

    public class GoogleApiClient
    {
        public interface IConnectionCallbacks
        {
            void OnConnected(Bundle connectionHint);
            void OnConnectionSuspended(int cause);
        }

        public interface IOnConnectionFailedListener { void OnConnectionFailed(ConnectionResult result); }

        internal Activity Activity;
        private IConnectionCallbacks _callbacks;
        private IOnConnectionFailedListener _failedListener;
        private bool _connecting;

        public void Connect()
        {
            if (_connecting) return;
            _connecting = true;
            Device.Post(() =>
            {
                if (GoogleApiAvailability.Mode == "failing") _failedListener.OnConnectionFailed(new ConnectionResult { ErrorMessage = "connection failed" });
                else _callbacks.OnConnected(null);
            });
        }

        public void Disconnect() => _connecting = false;

        public class Builder
        {
            private readonly GoogleApiClient _client = new();
            public Builder(Context context) => _client.Activity = (Activity)context;
            /// <summary>
            /// Drops both the API and its options; the real builder registers them on the client.
            /// </summary>
            public Builder AddApi(Api api, object options) => this;
            public Builder AddConnectionCallbacks(IConnectionCallbacks listener) { _client._callbacks = listener; return this; }
            public Builder AddOnConnectionFailedListener(IOnConnectionFailedListener listener) { _client._failedListener = listener; return this; }
            public GoogleApiClient Build() => _client;
        }
    }
}

namespace Android.Gms.Wallet
{
    public static class WalletConstants
    {
        public const int ThemeLight = 1, PaymentMethodTokenizationTypePaymentGateway = 1;
        public const string ExtraMaskedWallet = "com.google.android.gms.wallet.EXTRA_MASKED_WALLET", ExtraFullWallet = "com.google.android.gms.wallet.EXTRA_FULL_WALLET";
    }

    /// <summary>One builder serves every wallet type; it keeps only the request code that the flow reads.</summary>
    public class Builder<T> where T : WalletParameters, new()
    {
        private readonly T _built = new();
        /// <summary>
        /// This setter and the ones below ignore their values, so Build gives an object that holds
        /// only the request code; the real builders keep every setting.
        /// </summary>
        public Builder<T> SetEnvironment(int environment) => this;
        public Builder<T> SetTheme(int theme) => this;
        public Builder<T> SetMode(int mode) => this;
        public Builder<T> SetFragmentStyle(object style) => this;
        public Builder<T> SetPaymentMethodTokenizationParameters(object parameters) => this;
        public Builder<T> SetPaymentMethodTokenizationType(int type) => this;
        public Builder<T> AddParameter(string name, string value) => this;
        public Builder<T> SetMerchantName(string name) => this;
        public Builder<T> SetEstimatedTotalPrice(string price) => this;
        public Builder<T> SetTotalPrice(string price) => this;
        public Builder<T> SetCurrencyCode(string code) => this;
        public Builder<T> SetCart(object cart) => this;
        public Builder<T> SetGoogleTransactionId(string id) => this;
        public Builder<T> SetMaskedWalletRequest(object request) => this;
        public Builder<T> SetMaskedWalletRequestCode(int code) { _built.RequestCode = code; return this; }
        public T Build() => _built;
    }

    public class WalletParameters { internal int RequestCode; }
    public class PaymentMethodTokenizationParameters : WalletParameters { public static Builder<PaymentMethodTokenizationParameters> NewBuilder() => new(); }
    public class MaskedWalletRequest : WalletParameters { public static Builder<MaskedWalletRequest> NewBuilder() => new(); }
    public class FullWalletRequest : WalletParameters { public static Builder<FullWalletRequest> NewBuilder() => new(); }
    public class Cart : WalletParameters { public static Builder<Cart> NewBuilder() => new(); }

    public class MaskedWallet : IParcelable { public string GoogleTransactionId { get; init; } }
    public class PaymentMethodToken { public string Token { get; init; } }
    public class FullWallet : IParcelable { public PaymentMethodToken PaymentMethodToken { get; init; } }

    public static class WalletClass
    {
        public static readonly Api API = new();
        public static readonly PaymentsApi Payments = new();
        public class WalletOptions : WalletParameters { public class Builder : Builder<WalletOptions> { } }
    }

    public class PaymentsApi
    {
        /// <summary>
        /// Always answers Ok on the UI thread with a new token, whatever the request holds; the
        /// real call can also deliver an error result.
        /// </summary>
        public void LoadFullWallet(GoogleApiClient client, FullWalletRequest request, int requestCode) => Device.Post(() =>
            client.Activity.OnActivityResult(requestCode, Result.Ok, new Intent().PutExtra(WalletConstants.ExtraFullWallet,
                new FullWallet { PaymentMethodToken = new PaymentMethodToken { Token = $"{{\"id\":\"tok_{Guid.NewGuid():N}\",\"object\":\"token\",\"type\":\"card\",\"created\":{DateTimeOffset.UtcNow.ToUnixTimeSeconds()},\"livemode\":false,\"used\":false}}" } })));
    }
}

namespace Android.Gms.Wallet.Fragment
{
    public static class WalletFragmentMode { public const int BuyButton = 1; }
    public class WalletFragmentOptions : WalletParameters { public static Builder<WalletFragmentOptions> NewBuilder() => new(); }
    public class WalletFragmentInitParams : WalletParameters { public static Builder<WalletFragmentInitParams> NewBuilder() => new(); }

    public class WalletFragmentStyle
    {
        public WalletFragmentStyle SetBuyButtonText(int text) => this;
        public WalletFragmentStyle SetBuyButtonAppearance(int appearance) => this;
        public WalletFragmentStyle SetBuyButtonWidth(int width) => this;
        public WalletFragmentStyle SetBuyButtonHeight(int height) => this;
    }

    public class SupportWalletFragment : Android.Support.V4.App.Fragment
    {
        private int _requestCode;
        /// <summary>
        /// Ignores the options; the fragment always renders as the plain button below.
        /// </summary>
        public static SupportWalletFragment NewInstance(WalletFragmentOptions options) => new();
        public void Initialize(WalletFragmentInitParams startParams) => _requestCode = startParams.RequestCode;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var button = new Button(Activity) { ContentDescription = "BuyButton", Text = "Buy with Android Pay" };
            // A tap hands a masked wallet straight to the activity with Ok; on Android a wallet
            // screen comes in between.
            button.Click += (sender, args) => Activity.OnActivityResult(_requestCode, Result.Ok, new Intent().PutExtra(
                WalletConstants.ExtraMaskedWallet, new MaskedWallet { GoogleTransactionId = Guid.NewGuid().ToString() }));
            return button;
        }
    }
}

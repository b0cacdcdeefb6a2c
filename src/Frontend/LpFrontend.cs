/*
 * Implements the backend's IFrontend by posting each call to the UI thread of the static
 * CurrentActivity, which BaseActivity sets on create. MainApplication's OnCreate builds the
 * LpBackend with this frontend, so it must run before any backend call. An order status is shown
 * as a fragment. When the activity is stopped and supports postponing, the status is handed to the
 * activity instead.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using BackendLibrary;
using Frontend.Activities.DigitalOrdering;
using Frontend.Fragments;
using TorriDor;

namespace Frontend
{
    public enum ApplicationScreenType
    {
        DOCheckoutScreen,
        DOStatusScreen
    }

    public interface IDigitalOrderingStatusFragmentSupported
    {
        void PostponeOrderStatusFragment(Bundle postponedStatusFragmentArguments);
    }

    /// <summary>
    /// Shows on the current activity, on the UI thread, what the backend hands on.
    /// </summary>
    public class LpFrontend : IFrontend
    {
        public static ApplicationScreenType CurrentScreenType { get; set; }
        public static BaseActivity CurrentActivity { get; set; }

        public void ShowPopup(string message) =>
            CurrentActivity.RunOnUiThread(() => Toast.MakeText(CurrentActivity, message, ToastLength.Long).Show());

        public void ShowOrderStatus(long orderId, string status) => CurrentActivity.RunOnUiThread(() =>
        {
            var arguments = new Bundle();
            arguments.PutString(OrderStatusFragment.STATUS, $"Order {orderId}: {status}");
            // A stopped activity that does not implement the interface still gets the fragment
            // now.
            if (CurrentActivity.IsStopped && CurrentActivity is IDigitalOrderingStatusFragmentSupported activity)
            {
                activity.PostponeOrderStatusFragment(arguments);
                return;
            }
            OrderStatusFragment.NewInstance(arguments).ShowFragment();
            // Changed only when the fragment is actually shown, not when it is postponed.
            CurrentScreenType = ApplicationScreenType.DOStatusScreen;
        });

        public void LoadFullWallet() =>
            CurrentActivity.RunOnUiThread(() => (CurrentActivity as DigitalOrderingCheckoutActivity)?.LoadFullWallet());

        public void OnContentUpdated(int updateType) => CurrentActivity.RunOnUiThread(() =>
        {
            var param = new Bundle();
            param.PutInt("UPDATE_TYPE", updateType);
            // The update type travels in the bundle under UPDATE_TYPE, for example
            // LpBackend.UPDATE_TYPE_BANK_CARDS (120) after a card is deleted.
            CurrentActivity.UpdateContent(param);
        });
    }

    [Application]
    public class MainApplication : Application
    {
        public override void OnCreate()
        {
            base.OnCreate();
            new LpBackend(new LpFrontend());
        }
    }
}

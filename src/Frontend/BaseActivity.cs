/*
 * Base for the app's screens. On create it becomes LpFrontend.CurrentActivity, which every
 * frontend call runs against. It also tracks whether it is stopped, so an order status can be
 * postponed.
 */
using System;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;

namespace Frontend
{
    public class BaseActivity : AppCompatActivity
    {
        public bool IsStopped { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            LpFrontend.CurrentActivity = this;
        }

        protected override void OnStart()
        {
            base.OnStart();
            IsStopped = false;
        }

        protected override void OnStop()
        {
            IsStopped = true;
            base.OnStop();
        }

        protected virtual void OnContentUpdated(Bundle param = null)
        {
        }

        /// <summary>
        /// Lets LpFrontend reach the protected OnContentUpdated hook.
        /// </summary>
        internal void UpdateContent(Bundle param) => OnContentUpdated(param);

        /// <summary>
        /// Disables the view for a moment, so a repeated tap does nothing.
        /// </summary>
        protected void PreventViewDoubleClick(View view)
        {
            view.Enabled = false;
            // Re-enables the view after 1000 ms.
            view.PostDelayed(() => view.Enabled = true, 1000);
        }
    }
}

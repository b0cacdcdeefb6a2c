/*
 * Checkout fragments: a form with one field per question of the current zone, a time picker that
 * passes on only times within its bounds, and an order status text. ShowFragment adds any of them
 * over LpFrontend.CurrentActivity's content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using TorriDor;

namespace Frontend.Fragments
{
    public static class FragmentExtensions
    {
        /// <summary>
        /// Shows the fragment over the current activity.
        /// </summary>
        public static void ShowFragment(this Fragment fragment) =>
            LpFrontend.CurrentActivity.SupportFragmentManager.BeginTransaction().Add(Android.Resource.Id.Content, fragment).Commit();
    }

    /// <summary>
    /// One answer field a question of the current zone's form.
    /// </summary>
    public class NativeFormFragment : Fragment
    {
        public enum Type
        {
            DigigitalOrdering
        }

        private readonly Dictionary<string, EditText> _fields = new Dictionary<string, EditText>();

        public static NativeFormFragment NewInstance(Type type) => new NativeFormFragment();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var form = new LinearLayout(Activity);
            // With no current order or no question list, the form is empty.
            foreach (var question in LpBackend.Instance.DOEngine.CurrentOrder?.CurrentZone.Questions ?? new List<string>())
            {
                form.AddView(new TextView(Activity) { Text = question });
                // Each field is stored under its question text. ContentDescription reads the count
                // before the new field is stored, so fields are named FormAnswer0, FormAnswer1 and
                // so on. When two questions are equal, the later field replaces the earlier one in
                // the dictionary.
                form.AddView(_fields[question] = new EditText(Activity) { ContentDescription = "FormAnswer" + _fields.Count });
            }
            return form;
        }

        /// <summary>
        /// Reads the typed texts at call time, keyed by question.
        /// </summary>
        public Dictionary<string, string> GetAnswers() => _fields.ToDictionary(field => field.Key, field => field.Value.Text);
    }

    /// <summary>
    /// A time picker dialog that hands on a time within its bounds.
    /// </summary>
    public class AdvancedTimePickerFragment : DialogFragment
    {
        public class TimeSetEventArgs : EventArgs
        {
            public TimeSpan TimeSpanSet { get; set; }
        }

        public event EventHandler<TimeSetEventArgs> ValueSet;
        /// <summary>
        /// _min and _max bound the times passed on, both inclusive.
        /// </summary>
        private TimeSpan _time, _min, _max;
        private bool _is24HoursFormat;

        public static AdvancedTimePickerFragment NewInstance(int hour, int minute, bool is24HoursFormat,
            int minHours, int minMinutes, int maxHours, int maxMinutes) => new AdvancedTimePickerFragment
        {
            _time = new TimeSpan(hour, minute, 0), _is24HoursFormat = is24HoursFormat,
            _min = new TimeSpan(minHours, minMinutes, 0), _max = new TimeSpan(maxHours, maxMinutes, 0)
        };

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var picker = new TimePicker(Activity) { ContentDescription = "TimePicker", Hour = _time.Hours, Minute = _time.Minutes };
            picker.SetIs24HourView(_is24HoursFormat);
            // Each change of hour or minute checks the new time. A time outside the bounds is
            // ignored and the dialog stays open; the first time inside them closes the dialog and
            // raises ValueSet. With bounds 10:00–18:00, moving to 09:45 does nothing and moving to
            // 10:15 closes the dialog with 10:15.
            picker.TimeChanged += (sender, args) =>
            {
                var time = new TimeSpan(picker.Hour, picker.Minute, 0);
                if (time < _min || time > _max)
                {
                    return;
                }
                // Dismiss runs before the event is raised.
                Dismiss();
                ValueSet?.Invoke(this, new TimeSetEventArgs { TimeSpanSet = time });
            };
            return picker;
        }
    }

    /// <summary>
    /// Shows the order's status given in its arguments.
    /// </summary>
    public class OrderStatusFragment : Fragment
    {
        public const string STATUS = "STATUS";

        public static OrderStatusFragment NewInstance(Bundle arguments) => new OrderStatusFragment { Arguments = arguments };

        /// <summary>
        /// Shows the STATUS string that LpFrontend.ShowOrderStatus puts in the arguments.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) =>
            new TextView(Activity) { ContentDescription = "OrderStatus", Text = Arguments.GetString(STATUS) };
    }
}

/*
 * A LinearLayout that gives single selection across rows. Each added row must hold a RadioButton
 * with the id selector, and checking one row's button unchecks every other row's.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Frontend.Customviews
{
    /// <summary>
    /// Rows with a "selector" radio button each: checking one row unchecks the others.
    /// </summary>
    public class CustomRadioGroup : LinearLayout
    {
        public CustomRadioGroup(Context context) : base(context)
        {
        }

        private IEnumerable<View> Rows => Enumerable.Range(0, ChildCount).Select(GetChildAt);

        public override void AddView(View child)
        {
            base.AddView(child);
            // A row without a selector yields null here, and subscribing then throws, so every
            // added row needs one.
            var selector = child.FindViewById<RadioButton>(Resource.Id.selector);
            selector.CheckedChange += (sender, args) =>
            {
                // Unchecking also raises CheckedChange. Returning here keeps the loop below from
                // running for those events.
                if (!selector.Checked)
                {
                    return;
                }
                foreach (var row in Rows.Where(row => row != child))
                {
                    row.FindViewById<RadioButton>(Resource.Id.selector).Checked = false;
                }
            };
        }

        /// <summary>
        /// Null when no row is checked, otherwise the first checked row.
        /// </summary>
        public View GetCheckedViewContainer() =>
            Rows.FirstOrDefault(row => row.FindViewById<RadioButton>(Resource.Id.selector).Checked);
    }
}

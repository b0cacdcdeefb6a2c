// Stand-in for Android's views and widgets: only the members the app calls. Views are built from the app's .axml
// layouts, by the names in its Resource class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;

namespace Android.Views
{
    public enum ViewStates { Visible, Invisible, Gone }
    public enum SoftInput { StateAlwaysHidden = 3 }

    public class View
    {
        private readonly Dictionary<int, object> _tags = new();
        public View(Context context) => Context = context;
        public Context Context { get; }
        public int Id { get; set; }
        public string ContentDescription { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public ViewGroup Parent { get; internal set; }
        public event EventHandler Click;
        internal virtual bool Clickable => Click != null;
        internal virtual string Shown => null;
        /// <summary>
        /// Returns true even when no click handler is attached; Android returns false when no
        /// listener ran.
        /// </summary>
        public virtual bool PerformClick() { Click?.Invoke(this, EventArgs.Empty); return true; }
        public void SetTag(int key, object tag) => _tags[key] = tag;
        public object GetTag(int key) => _tags.GetValueOrDefault(key);
        /// <summary>
        /// Moves no focus and always reports success.
        /// </summary>
        public bool RequestFocus() => true;
        public bool PostDelayed(Action action, long delayMillis)
        {
            Task.Delay((int)delayMillis).ContinueWith(_ => Device.Post(action));
            return true;
        }
        public View FindViewById(int id) => FindViewById<View>(id);
        public T FindViewById<T>(int id) where T : View => (T)Tree(false).FirstOrDefault(v => v.Id == id);

        internal IEnumerable<View> Tree(bool visibleOnly) => visibleOnly && Visibility != ViewStates.Visible
            ? Enumerable.Empty<View>()
            : new[] { this }.Concat((this as ViewGroup)?.Children.SelectMany(c => c.Tree(visibleOnly)) ?? Enumerable.Empty<View>());
    }

    public class ViewGroup : View
    {
        public class LayoutParams { public const int MatchParent = -1; }
        internal readonly List<View> Children = new();
        public ViewGroup(Context context) : base(context) { }
        public int ChildCount => Children.Count;
        public View GetChildAt(int index) => Children[index];
        /// <summary>
        /// Accepts a child that already has a parent without complaint; Android throws
        /// IllegalStateException.
        /// </summary>
        public virtual void AddView(View child)
        {
            Children.Add(child);
            child.Parent = this;
        }
        /// <summary>
        /// Leaves the removed child's Parent set, while Android clears it on removal.
        /// </summary>
        public void RemoveView(View child) => Children.Remove(child);
        public void RemoveAllViews() => Children.Clear();
    }

    public class LayoutInflater
    {
        private const string ANDROID = "{http://schemas.android.com/apk/res/android}";
        private Context _context;
        public static LayoutInflater From(Context context) => new() { _context = context };

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Build(XElement.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "layout", Device.NameOf("Layout", resource) + ".axml")));
            if (attachToRoot) root.AddView(view);
            // Returns the inflated view even when it was attached to root; Android returns root in
            // that case.
            return view;
        }

        /// <summary>
        /// Only the id, text and visibility="gone" attributes are read; every other attribute, such
        /// as invisible, is ignored.
        /// </summary>
        private View Build(XElement element)
        {
            var tag = element.Name.LocalName;
            var type = typeof(View).Assembly.GetTypes().Concat(Device.App.GetTypes()).First(t => typeof(View).IsAssignableFrom(t) &&
                (string.Equals(t.FullName, tag, StringComparison.OrdinalIgnoreCase) || t.FullName == "Android.Widget." + tag || t.FullName == "Android.Views." + tag));
            var view = (View)Activator.CreateInstance(type, _context);
            if ((string)element.Attribute(ANDROID + "id") is string id) view.Id = Device.ValueOf("Id", id.Split('/')[1]);
            if ((string)element.Attribute(ANDROID + "text") is string text) ((Widget.TextView)view).Text = text;
            if ((string)element.Attribute(ANDROID + "visibility") == "gone") view.Visibility = ViewStates.Gone;
            foreach (var child in element.Elements()) ((ViewGroup)view).AddView(Build(child));
            return view;
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class LinearLayout : ViewGroup { public LinearLayout(Context context) : base(context) { } }
    public class FrameLayout : ViewGroup { public FrameLayout(Context context) : base(context) { } }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; } = "";
        internal override string Shown => Text;
        public void SetTypeface(Typeface typeface, TypefaceStyle style) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public InputTypes InputType { get; set; }
        public bool FocusableInTouchMode { get; set; } = true;
    }

    public class Button : TextView { public Button(Context context) : base(context) { } }

    public class RadioButton : TextView
    {
        private bool _checked;
        public RadioButton(Context context) : base(context) { }
        public event EventHandler CheckedChange;
        public bool Checked
        {
            get => _checked;
            // Raises CheckedChange on every set, even when the value does not change; Android
            // notifies only on a real change.
            set { _checked = value; CheckedChange?.Invoke(this, EventArgs.Empty); }
        }
        internal override bool Clickable => true;
        internal override string Shown => _checked ? "(checked)" : "( )";
        public override bool PerformClick()
        {
            Checked = true;
            return base.PerformClick();
        }
    }

    public class ImageView : View
    {
        private int _resource;
        public ImageView(Context context) : base(context) { }
        public void SetImageResource(int resId) => _resource = resId;
        public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable) => _resource = drawable.Resource;
        internal override string Shown => Device.NameOf("Drawable", _resource) ?? "";
    }

    public class ItemSelectedEventArgs : EventArgs { public int Position { get; init; } }

    public class Spinner : View
    {
        public Spinner(Context context) : base(context) { }
        public ArrayAdapter Adapter { get; set; }
        public int SelectedItemPosition { get; private set; }
        public object SelectedItem => SelectedItemPosition < Adapter?.Items.Count ? Adapter.Items[SelectedItemPosition] : null;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        internal override string Shown => $"{SelectedItem} [{string.Join(" | ", Adapter?.Items.Cast<object>() ?? Enumerable.Empty<object>())}]";
        /// <summary>
        /// Fires ItemSelected synchronously on every call, even for the current position; Android
        /// reports only a changed selection, after layout.
        /// </summary>
        public void SetSelection(int position)
        {
            SelectedItemPosition = position;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs { Position = position });
        }
    }

    public abstract class ArrayAdapter { internal abstract IList Items { get; } }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        private readonly List<T> _items;
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) => _items = objects.ToList();
        internal override IList Items => _items;
        public void SetDropDownViewResource(int resource) { }
        public T GetItem(int position) => _items[position];
        public void Remove(T item) => _items.Remove(item);
        public void Insert(T item, int index) => _items.Insert(index, item);
        public void Clear() => _items.Clear();
        public void AddAll(ICollection<T> collection) => _items.AddRange(collection);
    }

    public class TimePicker : View
    {
        private bool _is24HourView;
        public TimePicker(Context context) : base(context) { }
        public int Hour { get; set; }
        public int Minute { get; set; }
        public event EventHandler TimeChanged;
        public void SetIs24HourView(bool is24HourView) => _is24HourView = is24HourView;
        internal override string Shown => new DateTime(1, 1, 1, Hour, Minute, 0).ToString(_is24HourView ? "HH:mm" : "h:mm tt", CultureInfo.InvariantCulture);
        internal void Set(int hour, int minute)
        {
            (Hour, Minute) = (hour, minute);
            TimeChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public enum ToastLength { Short, Long }

    public class Toast
    {
        private string _text;
        public static Toast MakeText(Context context, string text, ToastLength duration) => new() { _text = text };
        /// <summary>
        /// Only records the text in Device.Popups for the screen command; the duration is ignored.
        /// </summary>
        public void Show() => Device.Popups.Add(_text);
    }
}

namespace Android.Support.Design.Widget
{
    public class TextInputLayout : Android.Widget.LinearLayout { public TextInputLayout(Context context) : base(context) { } }
}

namespace Android.Graphics
{
    public enum TypefaceStyle { Normal }
    public class Shader { public enum TileMode { Clamp, Repeat, Mirror } }

    public class Typeface
    {
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager assets, string path) =>
            File.Exists(System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", path)) ? new Typeface() : throw new FileNotFoundException(path);
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable { internal int Resource; }
    public class BitmapDrawable : Drawable { public Shader.TileMode? TileModeX { get; set; } }
}

namespace Android.Text
{
    public enum InputTypes { Null = 0, ClassText = 1 }
}

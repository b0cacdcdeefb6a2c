// Stand-in for the Android device: one activity at a time with its lifecycle (a new one destroys the last), one UI
// thread, and a text screen driven by commands (screen, tap ID [N], type ID TEXT, select ID N, time HH:MM, stop,
// start). Only the members the app calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

namespace Android
{
    public static class Resource
    {
        public static class Layout { public const int SimpleSpinnerItem = 17367048, SimpleSpinnerDropDownItem = 17367049; }
        public static class Id { public const int Content = 16908290; }
    }
}

namespace Android.App
{
    public class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    public class ApplicationAttribute : Attribute { }
    public class Application : Context { public virtual void OnCreate() { } }
    public enum Result { Canceled = 0, Ok = -1 }

    public class Activity : Context
    {
        internal readonly FrameLayout Content;
        public Activity() => Content = new FrameLayout(this) { Id = Resource.Id.Content };
        public void SetContentView(int layoutResId) => LayoutInflater.From(this).Inflate(layoutResId, Content, true);
        public View FindViewById(int id) => Content.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => Content.FindViewById<T>(id);
        /// <summary>
        /// Always queues the action on the device thread, even when called from that thread;
        /// Android runs it at once when it is already on the UI thread.
        /// </summary>
        public void RunOnUiThread(Action action) => Device.Post(action);
        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnStop() { }
        protected internal virtual void OnDestroy() { }
        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
    }

    /// <summary>The device: runs the activity on its UI thread and reads commands.</summary>
    public static class Device
    {
        private static readonly BlockingCollection<Action> Queue = new();
        public static readonly List<string> Popups = new();
        public static Activity Current { get; private set; }
        internal static Assembly App;

        static Device() => new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            foreach (var action in Queue.GetConsumingEnumerable()) action();
        }) { IsBackground = true }.Start();

        private class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Queue.Add(() => d(state));
        }

        internal static void Post(Action action) => Queue.Add(action);

        private static T Send<T>(Func<T> func)
        {
            var task = new Task<T>(func);
            Queue.Add(task.RunSynchronously);
            return task.Result;
        }

        internal static Type Res(string kind) => App.GetType(App.GetName().Name + ".Resource+" + kind);
        internal static string NameOf(string kind, int value) => Res(kind).GetFields().FirstOrDefault(f => (int)f.GetValue(null) == value)?.Name;
        internal static int ValueOf(string kind, string name) => (int)Res(kind).GetField(name).GetValue(null);

        public static void Start(Activity activity) => Send(() =>
        {
            Current?.OnDestroy();
            (App, Current) = (activity.GetType().Assembly, activity);
            Popups.Clear();
            activity.OnCreate(null);
            activity.OnStart();
            return 0;
        });

        /// <summary>Runs one command on the UI thread and returns what it prints.</summary>
        public static string Run(string command) => Send(() =>
        {
            var words = command.Split(' ');
            var views = Current.Content.Tree(true);
            switch (words[0])
            {
                case "screen":
                    return string.Join("\n", views.Where(v => v.Shown != null).Select(v => $"{Label(v)}: {v.Shown}{(v.Enabled ? "" : " (disabled)")}")
                        .Prepend("Title: " + (Current as AppCompatActivity)?.SupportActionBar.Title).Concat(Popups.Select(p => "Popup: " + p)));
                case "stop":
                    Current.OnStop();
                    return "";
                case "start":
                    Current.OnStart();
                    return "";
                case "time":
                    var time = TimeSpan.Parse(words[1]);
                    (views.OfType<TimePicker>().FirstOrDefault() ?? throw new ArgumentException("no time picker open")).Set(time.Hours, time.Minutes);
                    return "";
            }
            var view = views.Where(v => Label(v) == words[1]).ElementAtOrDefault(words[0] == "tap" && words.Length > 2 ? int.Parse(words[2]) : 0)
                ?? throw new ArgumentException("no view " + words[1]);
            switch (words[0])
            {
                case "tap":
                    while (view != null && !view.Clickable) view = view.Parent;
                    if (view?.Enabled == true) view.PerformClick();
                    break;
                case "type":
                    ((TextView)view).Text = string.Join(" ", words.Skip(2));
                    break;
                case "select":
                    ((Spinner)view).SetSelection(int.Parse(words[2]));
                    break;
                default:
                    throw new ArgumentException("unknown command " + words[0]);
            }
            return "";
        });

        private static string Label(View view) => (view.Id != 0 ? NameOf("Id", view.Id) : null) ?? view.ContentDescription ?? view.GetType().Name;

        /// <summary>Hands standard input to the device, a command a line, and prints what each prints.</summary>
        public static void Shell()
        {
            for (string line; (line = Console.ReadLine()) != null;)
            {
                try
                {
                    var output = Run(line.Trim());
                    if (output != "") Console.WriteLine(output);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + (e.InnerException ?? e).Message);
                }
            }
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public Res.Resources Resources { get; } = new();
        public Res.AssetManager Assets { get; } = new();
    }

    public class Intent
    {
        private readonly Dictionary<string, IParcelable> _extras = new();
        public Intent PutExtra(string name, IParcelable value)
        {
            _extras[name] = value;
            return this;
        }
        public IParcelable GetParcelableExtra(string name) => _extras.GetValueOrDefault(name);
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// Any id gives a drawable here, unlike Android, which throws Resources.NotFoundException for
    /// an id it does not know.
    /// </summary>
    public class Resources { public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.BitmapDrawable { Resource = id }; }
    public class AssetManager { }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple, SingleTop }
    public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }
}

namespace Android.OS
{
    public interface IParcelable { }

    public class Bundle
    {
        private readonly Dictionary<string, object> _values = new();
        public void PutInt(string key, int value) => _values[key] = value;
        /// <summary>
        /// A key that holds a non-int value throws InvalidCastException in this stub, unlike
        /// Android, which returns 0.
        /// </summary>
        public int GetInt(string key) => (int)_values.GetValueOrDefault(key, 0);
        public void PutString(string key, string value) => _values[key] = value;
        public string GetString(string key) => (string)_values.GetValueOrDefault(key);
    }

    public enum BuildVersionCodes { GingerbreadMr1 = 10, IceCreamSandwich = 14, M = 23 }
    /// <summary>
    /// This is fixed at M whatever machine runs it; on Android it reports the device's own API
    /// level.
    /// </summary>
    public static class Build { public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.M; } }
}

namespace Android.Runtime
{
    public class GeneratedEnumAttribute : Attribute { }
    public static class Extensions { public static T JavaCast<T>(this IParcelable instance) => (T)instance; }
}

namespace Android.Support.V4.App
{
    public class Fragment
    {
        public Activity Activity { get; internal set; }
        public Bundle Arguments { get; set; }
        public View View { get; internal set; }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
    }

    public class DialogFragment : Fragment { public void Dismiss() => View.Parent.RemoveView(View); }

    public class FragmentManager
    {
        internal Activity Activity;
        public FragmentTransaction BeginTransaction() => new() { _activity = Activity };
    }

    public class FragmentTransaction
    {
        internal Activity _activity;
        public FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            var container = _activity.FindViewById<ViewGroup>(containerViewId);
            fragment.Activity = _activity;
            // The fragment's view is created and attached here at once, with no other lifecycle
            // callbacks; Android does this only after Commit, asynchronously.
            container.AddView(fragment.View = fragment.OnCreateView(LayoutInflater.From(_activity), container, null));
            return this;
        }
        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            _activity.FindViewById<ViewGroup>(containerViewId).RemoveAllViews();
            return Add(containerViewId, fragment);
        }
        /// <summary>
        /// Does nothing here because Add has already applied the change; Android schedules the
        /// transaction and returns a negative number when it was not added to the back stack.
        /// </summary>
        public int Commit() => 0;
    }
}

namespace Android.Support.V7.App
{
    public class ActionBar
    {
        public string Title { get; set; }
        /// <summary>
        /// Ignores its argument; on Android this shows or hides the up arrow.
        /// </summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }
    }

    public class AppCompatActivity : Android.App.Activity
    {
        public ActionBar SupportActionBar { get; } = new();
        /// <summary>
        /// Each read gives a new manager here, while Android returns the same one for the activity.
        /// </summary>
        public FragmentManager SupportFragmentManager => new() { Activity = this };
    }
}

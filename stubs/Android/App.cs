// Stand-in for Android's Activity, Application and AlertDialog, and for the OS's part in running the
// app: starting activities, laying out their screens from Resources/layout, showing toasts and dialogs.
// The host and tests drive it through Application's public static members.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool NoHistory { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Activity : Context
    {
        internal View Content;

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        public virtual void Finish() => Application.Finish(this);

        public void SetContentView(int layoutResId) => Content = Application.Inflate(layoutResId);

        public T FindViewById<T>(int id) where T : View => (T)Find(Content, id);

        /// <summary>
        /// StartActivity uses intent.Type to pick the activity class to start, where Android would
        /// resolve the intent's target.
        /// </summary>
        public void StartActivity(Intent intent) => Application.Start(intent.Type);

        static View Find(View v, int id) => v == null || v.Id == id ? v : (v as ViewGroup)?.Children.Select(c => Find(c, id)).FirstOrDefault(f => f != null);
    }

    public class AlertDialog
    {
        public class Builder
        {
            string message;

            /// <summary>
            /// The context is ignored.
            /// </summary>
            public Builder(Context context)
            {
            }

            public Builder SetMessage(int messageId)
            {
                message = Application.GetString(messageId);
                return this;
            }

            /// <summary>
            /// The dialog is not displayed here, unlike on Android. Its message is only logged as
            /// "dialog: &lt;text&gt;" to Messages and the console, and no buttons or title are
            /// supported.
            /// </summary>
            public AlertDialog Show()
            {
                Application.Shown("dialog: " + message);
                return new AlertDialog();
            }
        }
    }

    public class Application
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static readonly List<Activity> stack = new List<Activity>();
        static readonly ConcurrentQueue<string> shown = new ConcurrentQueue<string>();
        static Type resource;
        // The app's Resource class: the one of the last activity started, else found among the loaded assemblies.
        static Type Res => resource ??= AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
            .Select(a => a.GetType(a.GetName().Name + ".Resource")).FirstOrDefault(t => t != null);

        public static Context Context { get; } = new Context();

        // Held while the UI is worked on: by MainThread, by Click and by Start.
        public static readonly object UiLock = new object();

        public static Activity CurrentActivity
        {
            get
            {
                lock (UiLock)
                {
                    return stack.LastOrDefault();
                }
            }
        }

        // Every toast and dialog shown so far, as "toast: <text>" or "dialog: <text>".
        public static string[] Messages => shown.ToArray();

        public static Activity StartMainLauncher(Assembly assembly) => Start(assembly.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));

        // className is the short or the full name of an Activity subclass of assembly.
        public static Activity Start(Assembly assembly, string className) => Start(assembly.GetTypes().Single(t => typeof(Activity).IsAssignableFrom(t) && (t.Name == className || t.FullName == className)));

        // As StartActivity does: the new activity is created and started on top, the one left
        // behind is destroyed when its [Activity] says NoHistory.
        public static Activity Start(Type activityType)
        {
            lock (UiLock)
            {
                resource = activityType.Assembly.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested) ?? resource;
                var left = stack.LastOrDefault();
                var activity = (Activity)Activator.CreateInstance(activityType);
                stack.Add(activity);
                // The saved state is always null. OnCreate and OnStart run at once on the calling
                // thread, with no OnResume, where Android runs them later on its main thread.
                activity.OnCreate(null);
                activity.OnStart();
                if (left != null && left.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    Finish(left);
                }
                return activity;
            }
        }

        // Clicks the view whose id is Resource.Id.<idName> in the current activity.
        public static void Click(string idName)
        {
            lock (UiLock)
            {
                CurrentActivity.FindViewById<View>(Id("Id", idName)).PerformClick();
            }
        }

        // The current activity's name, one line per view with an id (id name, type, text, [x] or [ ]
        // for check boxes, visibility), then the messages shown.
        public static string DescribeScreen()
        {
            var sb = new StringBuilder();
            lock (UiLock)
            {
                var activity = stack.LastOrDefault();
                sb.AppendLine("screen: " + activity?.GetType().Name);
                Describe(activity?.Content, sb);
            }
            foreach (var m in shown)
            {
                sb.AppendLine(m);
            }
            return sb.ToString().TrimEnd();
        }

        static void Describe(View v, StringBuilder sb)
        {
            if (v == null)
            {
                return;
            }
            if (v.Id != -1)
            {
                sb.Append("  " + Name("Id", v.Id) + " " + v.GetType().Name);
                if (v is TextView t)
                {
                    sb.Append(" \"" + t.Text + "\"");
                }
                if (v is CheckBox c)
                {
                    sb.Append(c.Checked ? " [x]" : " [ ]");
                }
                sb.AppendLine(" " + v.Visibility.ToString().ToLowerInvariant());
            }
            if (v is ViewGroup g)
            {
                foreach (var child in g.Children)
                {
                    Describe(child, sb);
                }
            }
        }

        internal static void Finish(Activity activity)
        {
            lock (UiLock)
            {
                if (stack.Remove(activity))
                {
                    // OnDestroy is called directly, without the OnPause and OnStop calls that
                    // Android makes before it.
                    activity.OnDestroy();
                }
            }
        }

        internal static void Shown(string message)
        {
            shown.Enqueue(message);
            Console.WriteLine(message);
        }

        static int Id(string kind, string name) => (int)Res.GetNestedType(kind).GetField(name).GetValue(null);

        static string Name(string kind, int id) => Res.GetNestedType(kind).GetFields().First(f => (int)f.GetValue(null) == id).Name;

        static XElement Load(params string[] path) => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", Path.Combine(path))).Root;

        internal static string GetString(int resId) => GetString(Name("String", resId));

        static string GetString(string name) => Load("values", "strings.xml").Elements("string").First(e => (string)e.Attribute("name") == name).Value;

        internal static View Inflate(int layoutResId) => Build(Load("layout", Name("Layout", layoutResId) + ".xml"));

        static View Build(XElement e)
        {
            // Any element not listed here becomes a plain ViewGroup, where Android's inflater
            // would create that view class or fail. Layout attributes such as sizes are ignored.
            View v = e.Name.LocalName switch
            {
                "LinearLayout" => new LinearLayout(),
                "TextView" => new TextView(),
                "Button" => new Button(),
                "CheckBox" => new CheckBox(),
                _ => new ViewGroup()
            };
            string Attr(string name) => (string)e.Attribute(A + name);
            if (Attr("id") is string id)
            {
                v.Id = Id("Id", id.Substring(id.IndexOf('/') + 1));
            }
            if (Attr("visibility") is string visibility)
            {
                v.Visibility = Enum.Parse<ViewStates>(visibility, true);
            }
            if (v is TextView t && Attr("text") is string text)
            {
                t.Text = text.StartsWith("@string/") ? GetString(text.Substring(8)) : text;
            }
            if (v is CheckBox c)
            {
                c.Checked = Attr("checked") == "true";
            }
            if (v is ViewGroup g)
            {
                g.Children.AddRange(e.Elements().Select(Build));
            }
            return v;
        }
    }
}

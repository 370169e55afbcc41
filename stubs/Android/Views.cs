// Stand-in for Android's views and widgets: the properties, clicks and toasts the app uses, no drawing.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class View
    {
        public int Id { get; set; } = -1;
        public ViewStates Visibility { get; set; }
        public event EventHandler Click;

        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class TextView : View
    {
        public string Text { get; set; } = "";

        public void SetText(int resId)
        {
            Text = Application.GetString(resId);
        }
    }

    public class Button : TextView
    {
    }

    public class CheckBox : Button
    {
        public bool Checked { get; set; }

        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }
    }

    public class LinearLayout : ViewGroup
    {
    }

    public class Toast
    {
        string text;

        /// <summary>
        /// The context and duration are ignored. Show records "toast: &lt;text&gt;" in the messages
        /// instead of displaying anything.
        /// </summary>
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast { text = Application.GetString(resId) };

        public void Show() => Application.Shown("toast: " + text);
    }
}

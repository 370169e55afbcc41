// Stand-in for Android's Context, Intent, Bundle and ScreenOrientation: just what the app calls.
using System;

namespace Android.Content
{
    public class Context
    {
    }

    public class Intent
    {
        internal readonly Type Type;

        public Intent(Context packageContext, Type type)
        {
            Type = type;
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

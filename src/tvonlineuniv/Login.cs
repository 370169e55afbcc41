/*
 * Sign-in screen launched first. The anonymous button records that choice in preferences and opens
 * Syncing, while the login button awaits nube.login() and opens Syncing on success. The code shown
 * to the user lives in AuthenticationHelper's static state; its StartPlay event fills in the URL
 * and code, reveals the info box and arms a timer that hides the box at expireTime. The helper and
 * its event outlive this activity, so OnCreate reshows a still-valid code and OnDestroy detaches
 * every handler and the timer.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Xamarin.Essentials;
using Android.Content.PM;
using TV_Universal.DataModel;
using System.Timers;
using Xamarin.Helpers;
using Xamarin.DataModel;
using System.Linq;

namespace tvonlineuniv
{
    [Activity(Theme = "@style/Theme.Leanback", MainLauncher = true, NoHistory = true, ScreenOrientation = ScreenOrientation.Landscape)]
    public class Login : Activity
    {
        Button btLogin;
        Button btAnonymous;
        TextView infoLoginURL;
        TextView infoLoginCode;
        LinearLayout box;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so its handler marshals UI
        /// work to the main thread.
        /// </summary>
        private System.Timers.Timer aTimer;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Set our view from the "login" layout resource
            SetContentView(Resource.Layout.login);
            btLogin = FindViewById<Button>(Resource.Id.btLogin);
            btAnonymous = FindViewById<Button>(Resource.Id.btAnonymous);
            infoLoginURL = FindViewById<TextView>(Resource.Id.infoLoginURL);
            infoLoginCode = FindViewById<TextView>(Resource.Id.infoLoginCode);
            box = FindViewById<LinearLayout>(Resource.Id.llInfoLogin);

            btAnonymous.Click += BtAnonymous_Click;
            btLogin.Click += BtLogin_Click;
            AuthenticationHelper.UiParent = this;
            AuthenticationHelper.StartPlay += AuthenticationHelper_StartPlay;
            if (AuthenticationHelper.code!=null)
            {
                // Now minus expireTime is negative only while the code is still valid, e.g. expiry
                // three minutes ahead gives -3, so an expired code is not shown again.
                if ((DateTimeOffset.Now.Subtract(AuthenticationHelper.expireTime).TotalMinutes < 0))
                {
                    infoLoginURL.Text = AuthenticationHelper.urlLogin;
                    infoLoginCode.Text = AuthenticationHelper.code;
                    box.Visibility = ViewStates.Visible;
                }
            }
        }

        private void ATimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopped first because the timer's AutoReset defaults to true and would otherwise
            // fire again every interval.
            aTimer.Stop();
            MainThread.InvokeOnMainThreadAsync(() =>
            {
                box.Visibility = ViewStates.Gone;
                Toast.MakeText(this, Resource.String.login_timeout, ToastLength.Long).Show();
            });
        }
        private void AuthenticationHelper_StartPlay(object sender, EventArgs e)
        {
            MainThread.InvokeOnMainThreadAsync(() =>
            {
                infoLoginURL.Text = AuthenticationHelper.urlLogin;
                infoLoginCode.Text = AuthenticationHelper.code;
                box.Visibility = ViewStates.Visible;
                if (aTimer != null)
                {
                    aTimer.Stop();
                    // Detaching the old timer keeps it from hiding the box after a newer code has
                    // been shown.
                    aTimer.Elapsed -= ATimer_Elapsed;
                }
                // The interval is the time left until the code expires, e.g. expiry five minutes
                // away gives 300000 milliseconds.
                aTimer = new System.Timers.Timer((AuthenticationHelper.expireTime-DateTime.UtcNow).TotalMilliseconds);
                aTimer.Start();
                aTimer.Elapsed += ATimer_Elapsed;
            });

        }

        private void BtAnonymous_Click(object sender, EventArgs e)
        {
            try
            {
                Preferences.Set("login", true);
                // Both flags persist in preferences across launches; the normal login path sets
                // only the first.
                Preferences.Set("loginAnonymous", true);
                StartActivity(new Intent(Android.App.Application.Context, typeof(Syncing)));
            }
            catch (System.Exception ex)
            {
            }

        }
        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            btLogin.Click -= BtLogin_Click;
            btAnonymous.Click -= BtAnonymous_Click;
            // The event is static, so leaving this handler attached would keep the destroyed
            // activity reachable and let it touch dead views.
            AuthenticationHelper.StartPlay -= AuthenticationHelper_StartPlay;
            if (aTimer!=null)
            {
                aTimer.Stop();
                aTimer.Elapsed -= ATimer_Elapsed;
            }

        }

        /// <summary>
        /// Async void handler: exceptions end here because nothing else can observe them. An expired
        /// code is told by the timer; any other failure is a failed sign-in.
        /// </summary>
        private async void BtLogin_Click(object sender, EventArgs e)
        {
            try
            {
                if (await nube.login())
                {
                    Preferences.Set("login", true);
                    StartActivity(new Intent(Android.App.Application.Context, typeof(Syncing)));

                }
                else
                {
                    Toast.MakeText(this, Resource.String.login_fail, ToastLength.Long).Show();
                }
            }
            catch (System.Exception ex)
            {
                if (!(ex is TimeoutException))
                {
                    Toast.MakeText(this, Resource.String.login_fail, ToastLength.Long).Show();
                }
            }
        }
    }
}

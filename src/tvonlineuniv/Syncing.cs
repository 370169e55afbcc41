using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Widget;
using Xamarin.Essentials;

namespace tvonlineuniv
{
    /// <summary>
    /// Shown after sign-in: brings in the account's backup, when the account passes its check,
    /// then the public channels and the private lists, and shows how it went.
    /// </summary>
    [Activity(Theme = "@style/Theme.Leanback")]
    public class Syncing : Activity
    {
        TextView status;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_syncing);
            status = FindViewById<TextView>(Resource.Id.txtSyncStatus);
            status.SetText(Resource.String.sync_running);
            bool ok = await Task.Run(Sincronizar);
            await MainThread.InvokeOnMainThreadAsync(() => status.SetText(ok ? Resource.String.sync_done : Resource.String.sync_failed));
        }

        static async Task<bool> Sincronizar()
        {
            bool backup = true;
            if (await DatosBBDD.Instance.checkStatusAccount())
            {
                backup = await DatosBBDD.Instance.syncInformation();
            }
            return await DatosBBDD.Instance.ActualizarListaPublica() && backup;
        }
    }
}

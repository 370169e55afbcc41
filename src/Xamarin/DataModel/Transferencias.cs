/*
 * Bindable transfer item holding a CancellationTokenSource that callers can cancel, plus an Alias
 * that raises PropertyChanged on every set.
 */
using System.Threading;

namespace Xamarin.DataModel
{
    class Transferencias : System.ComponentModel.INotifyPropertyChanged
    {
            private string alias;

            public CancellationTokenSource token { get; set; }
            public string Alias
            {
                get { return alias; }
                // The event fires even when the new alias equals the old one.
                set
                {
                    alias = value;
                    this.onPropertyChanged(this, "Alias");
                }
            }
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Subscribers are checked first, because invoking a null event would throw
            /// NullReferenceException.
            /// </summary>
            private void onPropertyChanged(object sender, string propertyName)
            {
                if (PropertyChanged!=null)
                {
                    PropertyChanged(sender, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }

    }
     
}

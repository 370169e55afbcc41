/*
 * Two list shapes. listas is a bindable in-memory list whose name, URL and id setters raise
 * PropertyChanged on every set. Listas is the SQLite-net table with an auto-increment ID and an
 * IsPublic flag.
 */
using SQLite;

namespace Xamarin.DataModel
{
	class listas : System.ComponentModel.INotifyPropertyChanged
	{
		private string nombre, url;
		private int id;
		public string Nombre
		{
			get { return nombre; }
			set
			{
				nombre = value;
				this.onPropertyChanged(this, "Nombre");
			}
		}
		public string Url
		{
			get { return url; }
			set
			{
				url = value;
				this.onPropertyChanged(this, "Url");
			}
		}
		public int ID
		{
			get { return id; }
			set
			{
				id = value;
				this.onPropertyChanged(this, "ID");
			}
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Skips raising the event when nothing is subscribed, instead of throwing on a null event.
		/// </summary>
		private void onPropertyChanged(object sender, string propertyName)
		{
			if (PropertyChanged!=null)
			{
				PropertyChanged(sender, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
	}

	class Listas
	{
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }
		[MaxLength(2000)]
		public string Nombre { get; set; }
		[MaxLength(2000)]
		public string Url { get; set; }
		public bool IsPublic { get; set; }
	}
}

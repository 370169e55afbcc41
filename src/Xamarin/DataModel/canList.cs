/*
 * Bindable channel row for the UI. Each of its fourteen properties stores into a private field and
 * then raises PropertyChanged with its own name, so bound views refresh. It mirrors the CanList
 * columns without storage attributes and without Public or UrlLogo.
 */
using System.Runtime.CompilerServices;

namespace Xamarin.DataModel
{
	public class canList : System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Backing fields start as null, false or zero until a setter runs.
		/// </summary>
		private string nombre, alias, url, epg;
		private bool visibilidad, favorito;
		private int id, idLista;
		private short player;
		private string imagen, datos, categoria, pais;
		private string tipo;
        
		public string Nombre
		{
			get { return nombre; }
			// Every setter raises the event even when the value is unchanged, so assigning the
			// same value again still makes listeners update.
			set
			{
				nombre = value;
				// This string must match the property name exactly; a misspelt name would leave
				// bindings unaware of the change.
				this.onPropertyChanged(this,"Nombre");
			}
		}
		public string Alias
		{
			get { return alias; }
			set
			{
				alias = value;
				this.onPropertyChanged(this, "Alias");
			}
		}
		public string EPG
		{
			get { return epg; }
			set
			{
				epg = value;
				this.onPropertyChanged(this, "EPG");
			}
		}
		public bool Visibilidad
		{
			get { return visibilidad; }
			set
			{
				visibilidad = value;
				this.onPropertyChanged(this, "Visibilidad");
			}
		}
		public bool Favorito
		{
			get { return favorito; }
			set
			{
				favorito = value;
				this.onPropertyChanged(this, "Favorito");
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
		public int IDLista
		{
			get { return idLista; }
			set
			{
				idLista = value;
				this.onPropertyChanged(this, "IDLista");
			}
		}
		/// <summary>
		/// Player is a short to match the column type in CanList.
		/// </summary>
		public short Player
		{
			get { return player; }
			set
			{
				player = value;
				this.onPropertyChanged(this, "Player");
			}
		}
		public string Imagen
		{
			get { return imagen; }
			set
			{
				imagen = value;
				this.onPropertyChanged(this, "Imagen");
			}
		}
		public string Datos
		{
			get { return datos; }
			set
			{
				datos = value;
				this.onPropertyChanged(this, "Datos");
			}
		}
		public string Pais
		{
			get { return pais; }
			set
			{
				pais = value;
				this.onPropertyChanged(this, "Pais");
			}
		}
		public string Categoria
		{
			get { return categoria; }
			set
			{
				categoria = value;
				this.onPropertyChanged(this, "Categoria");
			}
		}
		public string Tipo
		{
			get { return tipo; }
			set
			{
				tipo = value;
				this.onPropertyChanged(this, "Tipo");
			}
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// The sender is passed through, and every caller here passes this. The null check avoids a
		/// throw when no listener is attached.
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

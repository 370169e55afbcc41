/*
 * Two server shapes whose names differ only by case: servidores lives in memory, while Servidores
 * is a SQLite-net table.
 */
using SQLite;

namespace Xamarin.DataModel
{
	/// <summary>
	/// Plain in-memory server entry.
	/// </summary>
	class servidores
	{
		private string nombre;
		private int preferencia;
		public string Nombre
		{
			get { return nombre; }
			set { nombre = value; }
		}
		public int Preferencia
		{
			get { return preferencia; }
			set { preferencia = value; }
		}
	}
	class Servidores
	{
		/// <summary>
		/// Preferencia is the auto-increment key, so each newly inserted row gets a higher
		/// preference value.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int Preferencia { get; set; }
		[MaxLength(2000)]
		public string Nombre { get; set; }
	}
}

using SQLite;

namespace Xamarin.DataModel
{
	/// <summary>
	/// Plain in-memory server entry; Preferencia is kept in the field named id.
	/// </summary>
	class servidores
	{
		private string titulo;
		private int id;
		public string Nombre
		{
			get { return titulo; }
			set { titulo = value; }
		}
		public int Preferencia
		{
			get { return id; }
			set { id = value; }
		}
	}
	/// <summary>
	/// SQLite table; Preferencia doubles as the autoincrement key.
	/// </summary>
	class Servidores
	{
		[PrimaryKey, AutoIncrement]
		public int Preferencia { get; set; }
		[MaxLength(2000)]
		public string Nombre { get; set; }
	}
}

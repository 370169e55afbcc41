using SQLite;

namespace Xamarin.DataModel
{
	/// <summary>
	/// SQLite-net table of lists; ID is generated on insert.
	/// </summary>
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

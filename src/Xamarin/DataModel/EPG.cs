/*
 * SQLite-net tables for programme guide rows: one for the main guide and one for an external XMLTV
 * guide. EPGCanal is not stored and carries its date and time as ready-made text.
 */
using SQLite;

namespace Xamarin.DataModel
{
	class EPG
	{
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }
		[MaxLength(300)]
		public string NombreCanal { get; set; }
		/// <summary>
		/// Start and end are long values; their unit is set by whatever code writes these rows.
		/// </summary>
		public long HoraInicio { get; set; }
		public long HoraFin { get; set; }
		[MaxLength(1000)]
		public string NombrePrograma { get; set; }
		[MaxLength(300)]
		public string Imagen { get; set; }
	}

	class EPGExternoXMLTV
	{
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }
		[MaxLength(300)]
		public string NombreCanal { get; set; }
		public long HoraInicio { get; set; }
		public long HoraFin { get; set; }
		[MaxLength(1000)]
		public string NombrePrograma { get; set; }
	}


	public class EPGCanal
	{
		public string NombrePrograma { get; set; }
		public string NombreCanal { get; set; }
		public string Fecha { get; set; }
		public string Hora { get; set; }
	}
}

/*
 * SQLite-net table keyed by country name, with a logo, a logo URL and a visibility flag.
 */
using SQLite;

namespace Xamarin.DataModel
{
    class Paises
    {
		[PrimaryKey, MaxLength(2000)]
		public string Pais { get; set; }
		[MaxLength(2000)]
		public string Logo { get; set; }
		[MaxLength(2000)]
		public string UrlLogo { get; set; }
		public bool Visibilidad { get; set; }
	}
}

/*
 * SQLite-net table keyed by a device name of at most 256 characters.
 */
using SQLite;

namespace Xamarin.DataModel
{
    class DipositivosConocidosdb
    {
		[PrimaryKey, MaxLength(256)]
		public string Nombre { get; set; }
	}
}

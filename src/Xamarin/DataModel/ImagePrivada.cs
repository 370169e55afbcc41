/*
 * SQLite-net table that maps a channel name to a file path.
 */
using SQLite;

namespace Xamarin.DataModel
{
    class ImagePrivada
    {
		[PrimaryKey, MaxLength(500)]
		public string NameCanal { get; set; }

		[MaxLength(600)]
		public string RutaFile { get; set; }
	}
}

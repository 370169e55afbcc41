/*
 * SQLite-net table of file paths, where each path is stored once as the key.
 */
using SQLite;

namespace Xamarin.DataModel
{
    class Papelera
    {
		[PrimaryKey, MaxLength(500)]
		public string RutaFile { get; set; }
	}
}

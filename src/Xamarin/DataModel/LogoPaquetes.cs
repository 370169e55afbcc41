/*
 * Records for package logos and external guide sources. LogoPaquete and EPGExterno are SQLite-net
 * tables keyed by file name and by name. LogoPaqueteB adds a Logo string, and LogoPaqueteFiltro
 * holds only a package id.
 */
using SQLite;

namespace Xamarin.DataModel
{
	internal class LogoPaquete
	{
		[PrimaryKey,MaxLength(264)]
		public string NameFile { get; set; }
		[MaxLength(264)]
		public string IDPaquete { get; set; }
		public bool isLocal { get; set; }
		public bool isOnedrive { get; set; }
	}

	internal class LogoPaqueteB
	{
		public string NameFile { get; set; }
		public string IDPaquete { get; set; }
		public string Logo { get; set; }
		public bool isLocal { get; set; }
		public bool isOnedrive { get; set; }
	}
	class LogoPaqueteFiltro
	{
		public string IDPaquete { get; set; }
	}

	internal class EPGExterno
	{
		[PrimaryKey,MaxLength(264)]
		public string Name { get; set; }
		[MaxLength(264)]
		public string Url { get; set; }
	}
}

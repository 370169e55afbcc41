/*
 * In-memory guide shape: a guide string with a list of entries, each holding text start and end,
 * an integer progress and an image.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Xamarin.DataModel
{
    class EPGForTV
    {
		public string EPG { set; get; }
		public List<DetalleEPGForTV> Items { set; get; }
	}
    class DetalleEPGForTV
    {
		public string Nombre { set; get; }
		public string Inicio { set; get; }
		public string Fin { set; get; }
		public int Progreso { set; get; }
		public string Imagen { get; set; }
	}
}

/*
 * Store listing entry with a title, a description, integer Live and VoD counts, a price kept as
 * text and two URLs.
 */
using System.Runtime.CompilerServices;

namespace Xamarin.DataModel
{
    public class ItemTienda
    {
        public string Titulo { get; set; }
        public string Descripcion { get; set; }
        public int Live { get; set; }
        public int VoD { get; set; }
        public string Precio { get; set; }
        public string webCompraOficial { get; set; }
        public string UrlDirecto { get; set; }

    }
}

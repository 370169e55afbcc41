/*
 * Mutable playlist entry with getters and setters over six strings. Unlike the property-based
 * classes, its fields start with defaults instead of null.
 */
namespace Xamarin.DataModel
{
    public class M3U
    {
        /// <summary>
        /// These defaults hold until a setter runs: empty title, url and headers, category
        /// "private", a fixed logo path, and epg as the text "null" rather than a null reference.
        /// </summary>
        private string titulo = "", url = "", cat = "private", imagen= "/logos/privadas.png", headers = "", epg = "null";

        public void setTitulo(string titulo)
		{
			this.titulo = titulo;
		}

		public void setUrl(string url)
		{
			this.url = url;
		}

		public string getUrl()
		{
			return url;
		}

		public string getTitulo()
		{
			return titulo;
		}

		public string getCategoria()
		{
			return cat;
		}

		public void setCategoria(string cat)
		{
			this.cat = cat;
		}

		public string getImagen()
		{
			return imagen;
		}

		public void setImagen(string imagen)
		{
			this.imagen = imagen;
		}

		public string getHeaders()
		{
			return headers;
		}

		public void setHeaders(string headers)
		{
			this.headers = headers;
		}

		public string getEPG()
		{
			return epg;
		}

		public void setEPG(string epg)
		{
			this.epg = epg;
		}

	}
}

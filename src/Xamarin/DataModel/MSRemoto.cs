/*
 * Remote entry described by id, name, family and state strings. The single constructor sets all
 * four, and each stays writable afterwards.
 */
using System.Runtime.CompilerServices;

namespace Xamarin.DataModel
{
    public class MSRemoto
    {

        /// <summary>
        /// The parameter order is id, nombre, familia, estado.
        /// </summary>
        public MSRemoto(string id, string nombre, string familia, string estado)
        {
            Nombre = nombre;
            Id = id;
            Familia = familia;
            Estado = estado;
        }

        public string Nombre { get; set; }


        public string Id { get; set; }

        public string Familia { get; set; }

        public string Estado { get; set; }

    }
}

/*
 * Plain account record holding a user's id, email and name, two DateTimeOffset timestamps and two
 * extra strings; it has no behaviour and no storage attributes.
 */
using System;
using System.Runtime.CompilerServices;

namespace Xamarin.DataModel
{
    public class CuentaUsuario
    {

        public string UserId { get; set; }
        public string Email { get; set; }
        public string Nombre { get; set; }
        public DateTimeOffset FechaActualizacion { get; set; }
        public DateTimeOffset FechaExpiracion { get; set; }
        public string DatosExtra { get; set; }
        public string NombreExtra { get; set; }

    }
}

using SQLite;

namespace Xamarin.DataModel
{
    /// <summary>
    /// SQLite-net table; each property maps to a column, and MaxLength sets the declared column
    /// size.
    /// </summary>
    public class CanListas
    {
        /// <summary>
        /// ID is assigned by SQLite on insert, so a new row should leave it at zero.
        /// </summary>
        [PrimaryKey, AutoIncrement]

        public int ID { get; set; }
        public int IDLista { get; set; }
        [MaxLength(1000)]
        public string Nombre { get; set; }
        [MaxLength(1000)]
        public string Alias { get; set; }
        public bool Visibilidad { get; set; }
        [MaxLength(1000)]
        public string EPG { get; set; }
        [MaxLength(1000)]
        public string Categoria { get; set; }
        [MaxLength(1000)]
        public string Url { get; set; }


        /// <summary>
        /// Comparison delegate for List.Sort; orders rows by ascending ID, the insertion order
        /// given by autoincrement.
        /// </summary>
        internal static int CompareCaseroID(CanListas x, CanListas y)
        {
            return x.ID.CompareTo(y.ID);
        }
    }

    /// <summary>
    /// SQLite-net table of channels: the columns of CanListas, plus the fields of public and
    /// private channels.
    /// </summary>
    public class CanList : CanListas
    {
        public bool Public { get; set; }
        public bool Favorito { get; set; }
        [MaxLength(1000)]
        public string Pais { get; set; }
        public short Player { get; set; }
        public string Datos { get; set; }
        [MaxLength(1000)]
        public string Imagen { get; set; }
        [MaxLength(1000)]
        public string Tipo { get; set; }
        [MaxLength(1000)]
        public string UrlLogo { get; set; }
    }

    /// <summary>
    /// A recently watched channel; a larger Tiempo is more recent.
    /// </summary>
    public class CanListRecently : CanList
    {
        public int Tiempo { get; set; }
    }
}

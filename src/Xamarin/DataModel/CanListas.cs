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
}

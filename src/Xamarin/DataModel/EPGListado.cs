/*
 * SQLite-net table keyed by a text id of up to 400 characters, holding a country and a channel.
 */
using SQLite;

namespace Xamarin.DataModel
{
    class EPGListado
    {
        [PrimaryKey, MaxLength(400)]
        public string id { get; set; }
        [MaxLength(2000)]
        public string Pais { get; set; }
        [MaxLength(2000)]
        public string Canal { get; set; }
    }
}

/*
 * SQLite-net table of timer rows keyed by a text Id. Each row has a title, URL, data, a public
 * flag, long Start and Duracion values and a player number.
 */
using SQLite;

namespace Xamarin.DataModel
{
    class TimerGrabacionFutura
    {

		[PrimaryKey, MaxLength(256)]
        public string Id { get; set; }
		[MaxLength(3000)]
		public string Titulo { get; set; }
		[MaxLength(1000)]
		public string Url { get; set; }
		[MaxLength(1000)]
		public string Datos { get; set; }
		public bool Publico { get; set; }
		public long Start { get; set; }
		public long Duracion { get; set; }
        public int player { get; set; }

    }
}

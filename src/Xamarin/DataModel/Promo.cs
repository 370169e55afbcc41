/*
 * Promotion with a type string and an integer amount.
 */
namespace Xamarin.DataModel
{
    class Promo
    {
		public string tipo { get; set; }
		public int cantidad { get; set; }
	}
}

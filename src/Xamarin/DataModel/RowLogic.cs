/*
 * JSON row that Newtonsoft.Json maps from the keys id, url, pl and datos. It carries no SQLite-net
 * attributes.
 */
using Newtonsoft.Json;
using SQLite;
using System.Runtime.CompilerServices;

namespace Xamarin.DataModel
{
    class RowLogic
    {
        [JsonProperty("id")]
        public string Id { set; get; }
        [JsonProperty("url")]
        public string Url { set; get; }
        [JsonProperty("pl")]
        public int Pl { set; get; }
        [JsonProperty("datos")]
        public string Datos { set; get; }
    }
}

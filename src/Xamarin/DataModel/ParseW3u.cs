/*
 * Flattens a nested W3U JSON playlist into M3U entries, each tagged with its nearest enclosing
 * group name as category. readAll starts at the root's groups, and readGroups recurses through
 * nested "groups" or "stations" arrays until it reaches items with neither. Such items are kept
 * only when checkServer accepts their URL. Results build up across calls, so getLista returns
 * everything read so far.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;


namespace Xamarin.DataModel {
	class ParseW3u
	{
		List<M3U> list = new List<M3U>();
		/// <summary>
		/// Title and image pairs, one per accepted entry, in the same order as list.
		/// </summary>
		List<string[]> imagenes = new List<string[]>();
		public void readAll(JObject json){
			// A list without its name or groups is not a W3U list, and throws here.
			String cat = json ["name"].ToString ();
			JToken groups = json ["groups"];
			readGroups (groups, cat);
		}
		/// <summary>
		/// cat is the enclosing group's name. An item missing "name", "url" or "image" throws and
		/// is skipped silently by the catch, so one bad entry does not stop its siblings.
		/// </summary>
		void readGroups(JToken json,String cat){
			foreach (JToken i in json) {
				try {
					if (i ["groups"] != null) {
						String catN = i ["name"].ToString ();
						readGroups (i ["groups"], catN);
					} else {
						if (i ["stations"] == null) {
							M3U item = new M3U ();
							item.setCategoria (cat.Replace("|","").Replace ("'", "").Replace ("´", "").Replace("#","").Replace("/", ""));
							item.setTitulo (i ["name"].ToString().Replace("|","").Replace ("'", "").Replace ("´", "").Replace("#","").Replace("/", ""));
							item.setUrl (i ["url"].ToString());
							if (checkServer (item.getUrl())) {
								String[] canal = { item.getTitulo (), i ["image"].ToString () };
								imagenes.Add (canal);
								list.Add (item);
							}
						} else {
							String catN = i ["name"].ToString ();
							readGroups (i ["stations"], catN);
						}
					}

				} catch (Exception e) {
				}


			}

		}
		public List<M3U> getLista(){
			return list;
		}


		/// <summary>
		/// Rejects listed hosts and any string Uri cannot parse, such as a relative path;
		/// "streamplay" must match exactly, the others match as substrings.
		/// </summary>
		public bool checkServer(String url){
			try {
				Uri myUri = new Uri (url);
				String nombre = myUri.Host;
				if (nombre.Contains ("dailymotion") || nombre.Equals ("streamplay") || nombre.Contains ("streamin.to") || nombre.Contains ("flashx.tv") || nombre.Contains ("nowvideo.sx") || nombre.Contains ("streamcloud.eu") || nombre.Contains ("powvideo.net") || nombre.Contains ("diskokosmiko.mx") || nombre.Contains ("streamplay.to") || nombre.Contains ("gamovideo.com") || nombre.Contains ("openload.co") || nombre.Contains ("spruto.tv") || nombre.Contains ("nowvideo") || nombre.Contains ("copiapop.com") || nombre.Contains ("vk.com") || nombre.Contains ("openload.co") || nombre.Contains ("vidspot.com")|| nombre.Contains ("ponlatv.com")|| nombre.Contains ("ponlatv.net")) {

					return false;
				} else {
					return true;
				}
			} catch (Exception e) {
				return false;
			}
		}

	}


}

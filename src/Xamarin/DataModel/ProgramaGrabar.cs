/*
 * Pairs a CanList channel with an isLocal flag.
 */
using System;

namespace Xamarin.DataModel
{
    class ProgramaGrabar
    {
		public CanList canal { get; set; }
		public Boolean isLocal { get; set; }
	}
}

/*
 * Event data carrying the city chosen on the city selection page.
 */
using System;
using Taxi.Model;

namespace Taxi.Views
{
	public class CitySelectedEventArgs : EventArgs
	{
		public City City { get; set; }
	}
}

/*
 * Trip options with constructor defaults: one car, CarClass boxed as int 0, flags off, and
 * DateTime left at its default value.
 */
namespace Taxi.Model
{
    using System;

    public class TripModel
    {
        public TripModel()
        {
            DateTimeSet = false;
            CarClass = 0;
            Animal = false;
            CarAmount = 1;
            AC = false;
        }
        
        public bool DateTimeSet { get; set; }

        public DateTime DateTime { get; set; }

        public object CarClass { get; set; }

        public bool Animal { get; set; }

        public int CarAmount { get; set; }

        public bool AC { get; set; }
    }
}

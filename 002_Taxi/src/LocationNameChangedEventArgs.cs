/*
 * Event data carrying a location's previous and new name strings.
 */
using System;

namespace Taxi
{
    public class LocationNameChangedEventArgs : EventArgs
    {
        public string OldName { get; set; }
        public string NewName { get; set; }
    }
}

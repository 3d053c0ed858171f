/*
 * Event data that carries the new checked state, fixed when the object is built.
 */
using System;

namespace Taxi.Controls
{
    public class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(bool value)
        {
            Checked = value;
        }

        public bool Checked { get; }
    }
}

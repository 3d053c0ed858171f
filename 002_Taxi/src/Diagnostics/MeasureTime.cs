/*
 * Disposable scope that takes a measurement name; its constructor and Dispose perform no work.
 */
namespace Taxi.Diagnostics
{
    using System;

    public class MeasureTime : IDisposable
    {
        public MeasureTime(string measurementName)
        { 
            
        }

        public void Dispose()
        { 
            
        }
    }
}

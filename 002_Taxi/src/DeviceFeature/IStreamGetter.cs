/*
 * A contract that opens a Stream for a given file path.
 */
using System.IO;

namespace Taxi.DeviceFeature
{
    public interface IStreamGetter
    {
        Stream FromFile(string pathToFile);
    }
}

/*
 * A contract that returns a phone number as a string, synchronously.
 */
namespace Taxi.DeviceFeature
{
	public interface IPhoneNumberAcquirer
	{
		 string AcquirePhoneNumber();
	}
}

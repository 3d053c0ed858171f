/*
 * A platform hook that dials the given phone number string.
 */
namespace Taxi
{
    public interface IPhoneDialer
    {
        void DialNumber(string phone);
    }
}

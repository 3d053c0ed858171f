/*
 * Enums for registration: the sign-in method, the status of an entry field, and which input gets
 * focus.
 */
namespace Taxi.Presentation.Registration
{
    public enum AuthorizationType
    {
        NotSelected,
        Phone,
        Sms,
        Telegram
    }

    public enum EntryState
    {
        Normal,
        Error,
        Success
    }

    public enum FocusFor
    {
        PhoneNumber,
        VerificationCode
    }
}

/*
 * Notification channels plus Unknown and NotSet, where Unknown is the default value 0.
 */
namespace Taxi
{
    public enum NotificationType
    {
        Unknown,
        NotSet,
        Push,
        Sms,
        PhoneCall,
        TelegramBot,
        Viber
    }
}

/*
 * Carries the newly chosen Language as its only value.
 */
#pragma warning disable CS0168 

namespace Taxi.Messaging.messages
{
    public class LanguageChangedMessage : IMessage
    {
        public LanguageChangedMessage(Language language)
        {
            Lang = language;
        }

        public Language Lang { get; }
    }
}

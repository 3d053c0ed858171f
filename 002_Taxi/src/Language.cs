/*
 * Selectable languages, with Unknown first so that default(Language) is Unknown.
 */
namespace Taxi
{
    public enum Language
    {
        Unknown,
        English,
        Russian,
        Ukrainian,
        Azerbaijani,
        French
    }
}

/*
 * Holds string keys whose values equal their own field names through nameof. For example,
 * AppOnSleep has the value "AppOnSleep". The keys are therefore distinct, and they follow any
 * rename of a field. They are static readonly rather than const, so they can't appear in switch
 * case labels or attribute arguments. Code that compares against these keys should use the fields
 * rather than literal strings.
 */
#pragma warning disable SA1649 // file name should match first type name
namespace Taxi.Helpers
#pragma warning restore SA1649 // file name should match first type name
{
    public static class MessageKeys
    {
        public static readonly string AppOnSleep = nameof(AppOnSleep);

        public static readonly string AppOnResume = nameof(AppOnResume);

        public static readonly string SearchPoint = nameof(SearchPoint);

        public static readonly string EvaluateJavaScript = nameof(EvaluateJavaScript);

        public static readonly string PageOnDisappearing = nameof(PageOnDisappearing);

        public static readonly string HighlightScrollIndicators = nameof(HighlightScrollIndicators);

        public static readonly string ConnectionStatusChanged = nameof(ConnectionStatusChanged);

        public static readonly string CitySelected = nameof(CitySelected);

        public static readonly string ClosePopup = nameof(ClosePopup);

        public static readonly string SendVoiceMessage = nameof(SendVoiceMessage);

        public static readonly string OnRecordingStarted = nameof(OnRecordingStarted);

        public static readonly string OnRecordingStopped = nameof(OnRecordingStopped);

        public static readonly string HideMainBottomMenu = nameof(HideMainBottomMenu);

        public static readonly string CallTaxiButtonClicked = nameof(CallTaxiButtonClicked);

        public static readonly string CanMakeOrder = nameof(CanMakeOrder);

        public static readonly string ViewEvent = nameof(ViewEvent);

        /// <summary>
        /// The value is the field name spelled exactly as here, so any literal used to match it
        /// must use the same spelling.
        /// </summary>
        public static readonly string UserModelChaned = nameof(UserModelChaned);

    }
}

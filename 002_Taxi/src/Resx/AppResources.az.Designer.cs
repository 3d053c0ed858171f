namespace Taxi.Resx {
    using System;
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class AppResources_az {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateInternalCode")]
        internal AppResources_az() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, используемый этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.Equals(null, resourceMan)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Taxi.Resx.AppResources.az", typeof(AppResources_az).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AlertNo {
            get {
                return ResourceManager.GetString("AlertNo", resourceCulture);
            }
        }
        
        internal static string AlertYes {
            get {
                return ResourceManager.GetString("AlertYes", resourceCulture);
            }
        }
        
        internal static string BalanceLabel {
            get {
                return ResourceManager.GetString("BalanceLabel", resourceCulture);
            }
        }
        
        internal static string BalanceTitle {
            get {
                return ResourceManager.GetString("BalanceTitle", resourceCulture);
            }
        }
        
        internal static string CalcPriceTitle {
            get {
                return ResourceManager.GetString("CalcPriceTitle", resourceCulture);
            }
        }
        
        internal static string calc_button_title {
            get {
                return ResourceManager.GetString("calc_button_title", resourceCulture);
            }
        }
        
        internal static string show_tariffs_title {
            get {
                return ResourceManager.GetString("show_tariffs_title", resourceCulture);
            }
        }
        
        internal static string CallTaxiButton {
            get {
                return ResourceManager.GetString("CallTaxiButton", resourceCulture);
            }
        }
        
        internal static string cancel_order_calldisp {
            get {
                return ResourceManager.GetString("cancel_order_calldisp", resourceCulture);
            }
        }
        
        internal static string cant_determine_addr {
            get {
                return ResourceManager.GetString("cant_determine_addr", resourceCulture);
            }
        }
        
        internal static string cant_connect_to_server {
            get {
                return ResourceManager.GetString("cant_connect_to_server", resourceCulture);
            }
        }
        
        internal static string DeletePhoneNumber {
            get {
                return ResourceManager.GetString("DeletePhoneNumber", resourceCulture);
            }
        }
        
        internal static string FavoriteRadio {
            get {
                return ResourceManager.GetString("FavoriteRadio", resourceCulture);
            }
        }
        
        internal static string FeedbackSent {
            get {
                return ResourceManager.GetString("FeedbackSent", resourceCulture);
            }
        }
        
        internal static string FeedbackTitle {
            get {
                return ResourceManager.GetString("FeedbackTitle", resourceCulture);
            }
        }
        
        internal static string FromLabel {
            get {
                return ResourceManager.GetString("FromLabel", resourceCulture);
            }
        }
        
        internal static string MenuFeedback {
            get {
                return ResourceManager.GetString("MenuFeedback", resourceCulture);
            }
        }
        
        internal static string MenuPrice {
            get {
                return ResourceManager.GetString("MenuPrice", resourceCulture);
            }
        }
        
        internal static string MenuProfile {
            get {
                return ResourceManager.GetString("MenuProfile", resourceCulture);
            }
        }
        
        internal static string NoConnectionMessage {
            get {
                return ResourceManager.GetString("NoConnectionMessage", resourceCulture);
            }
        }
        
        internal static string OrdersHistoryTitle {
            get {
                return ResourceManager.GetString("OrdersHistoryTitle", resourceCulture);
            }
        }
        
        internal static string ProfileTitle {
            get {
                return ResourceManager.GetString("ProfileTitle", resourceCulture);
            }
        }
        
        internal static string RadioTitle {
            get {
                return ResourceManager.GetString("RadioTitle", resourceCulture);
            }
        }
        
        internal static string really_cancel_order {
            get {
                return ResourceManager.GetString("really_cancel_order", resourceCulture);
            }
        }
        
        internal static string RegistrationSmsSent {
            get {
                return ResourceManager.GetString("RegistrationSmsSent", resourceCulture);
            }
        }
        
        internal static string RegistrationTelegramSent {
            get {
                return ResourceManager.GetString("RegistrationTelegramSent", resourceCulture);
            }
        }
        
        internal static string RegistrationWeWillCallYou {
            get {
                return ResourceManager.GetString("RegistrationWeWillCallYou", resourceCulture);
            }
        }
        
        internal static string RegistrationStaticLabel {
            get {
                return ResourceManager.GetString("RegistrationStaticLabel", resourceCulture);
            }
        }
        
        internal static string RegistrationPhoneNumberExample {
            get {
                return ResourceManager.GetString("RegistrationPhoneNumberExample", resourceCulture);
            }
        }
        
        internal static string VerificationCodePlaceholder {
            get {
                return ResourceManager.GetString("VerificationCodePlaceholder", resourceCulture);
            }
        }
        
        internal static string RegistrationTitle {
            get {
                return ResourceManager.GetString("RegistrationTitle", resourceCulture);
            }
        }
        
        internal static string RegistrationWrongSms {
            get {
                return ResourceManager.GetString("RegistrationWrongSms", resourceCulture);
            }
        }
        
        internal static string RegistrationWrongPhoneNumber {
            get {
                return ResourceManager.GetString("RegistrationWrongPhoneNumber", resourceCulture);
            }
        }
        
        internal static string SettingsTitle {
            get {
                return ResourceManager.GetString("SettingsTitle", resourceCulture);
            }
        }
        
        internal static string specify_start_addr {
            get {
                return ResourceManager.GetString("specify_start_addr", resourceCulture);
            }
        }
        
        internal static string FailedDetermineStartAddress {
            get {
                return ResourceManager.GetString("FailedDetermineStartAddress", resourceCulture);
            }
        }
        
        internal static string TopUpButton {
            get {
                return ResourceManager.GetString("TopUpButton", resourceCulture);
            }
        }
        
        internal static string TripFeedbackBlackList {
            get {
                return ResourceManager.GetString("TripFeedbackBlackList", resourceCulture);
            }
        }
        
        internal static string TripFeedbackDistance {
            get {
                return ResourceManager.GetString("TripFeedbackDistance", resourceCulture);
            }
        }
        
        internal static string TripFeedbackFav {
            get {
                return ResourceManager.GetString("TripFeedbackFav", resourceCulture);
            }
        }
        
        internal static string TripFeedbackMin {
            get {
                return ResourceManager.GetString("TripFeedbackMin", resourceCulture);
            }
        }
        
        internal static string TripFeedbackPrice {
            get {
                return ResourceManager.GetString("TripFeedbackPrice", resourceCulture);
            }
        }
        
        internal static string TripFeedbackTitle {
            get {
                return ResourceManager.GetString("TripFeedbackTitle", resourceCulture);
            }
        }
        
        internal static string TripFeedbackOptionsTitle {
            get {
                return ResourceManager.GetString("TripFeedbackOptionsTitle", resourceCulture);
            }
        }
        
        internal static string TripFeedbackWait {
            get {
                return ResourceManager.GetString("TripFeedbackWait", resourceCulture);
            }
        }
        
        internal static string TripFeedbackStartAddress {
            get {
                return ResourceManager.GetString("TripFeedbackStartAddress", resourceCulture);
            }
        }
        
        internal static string TripFeedbackEndAddress {
            get {
                return ResourceManager.GetString("TripFeedbackEndAddress", resourceCulture);
            }
        }
        
        internal static string TripSettingsCurrentTabTitle {
            get {
                return ResourceManager.GetString("TripSettingsCurrentTabTitle", resourceCulture);
            }
        }
        
        internal static string TripSettingsRegularTabTitle {
            get {
                return ResourceManager.GetString("TripSettingsRegularTabTitle", resourceCulture);
            }
        }
        
        internal static string TripSettingsBusiness {
            get {
                return ResourceManager.GetString("TripSettingsBusiness", resourceCulture);
            }
        }
        
        internal static string TripSettingsComfort {
            get {
                return ResourceManager.GetString("TripSettingsComfort", resourceCulture);
            }
        }
        
        internal static string TripSettingsButton {
            get {
                return ResourceManager.GetString("TripSettingsButton", resourceCulture);
            }
        }
        
        internal static string TripSettingsCarType {
            get {
                return ResourceManager.GetString("TripSettingsCarType", resourceCulture);
            }
        }
        
        internal static string TripSettingsConditioner {
            get {
                return ResourceManager.GetString("TripSettingsConditioner", resourceCulture);
            }
        }
        
        internal static string TripSettingsMinivan {
            get {
                return ResourceManager.GetString("TripSettingsMinivan", resourceCulture);
            }
        }
        
        internal static string TripSettingsNumberOfCars {
            get {
                return ResourceManager.GetString("TripSettingsNumberOfCars", resourceCulture);
            }
        }
        
        internal static string TripSettingsTariff {
            get {
                return ResourceManager.GetString("TripSettingsTariff", resourceCulture);
            }
        }
        
        internal static string TripSettingsOrderToTime {
            get {
                return ResourceManager.GetString("TripSettingsOrderToTime", resourceCulture);
            }
        }
        
        internal static string TripSettingsPet {
            get {
                return ResourceManager.GetString("TripSettingsPet", resourceCulture);
            }
        }
        
        internal static string TripSettingsSetTime {
            get {
                return ResourceManager.GetString("TripSettingsSetTime", resourceCulture);
            }
        }
        
        internal static string TripSettingsStandard {
            get {
                return ResourceManager.GetString("TripSettingsStandard", resourceCulture);
            }
        }
        
        internal static string TripSettingsTitle {
            get {
                return ResourceManager.GetString("TripSettingsTitle", resourceCulture);
            }
        }
        
        internal static string StartPageTimePrefix {
            get {
                return ResourceManager.GetString("StartPageTimePrefix", resourceCulture);
            }
        }
        
        internal static string StartPageAddressPlaceholder {
            get {
                return ResourceManager.GetString("StartPageAddressPlaceholder", resourceCulture);
            }
        }
        
        internal static string TripFeedbackKm {
            get {
                return ResourceManager.GetString("TripFeedbackKm", resourceCulture);
            }
        }
        
        internal static string CalculateError {
            get {
                return ResourceManager.GetString("CalculateError", resourceCulture);
            }
        }
        
        internal static string FeedbackSend {
            get {
                return ResourceManager.GetString("FeedbackSend", resourceCulture);
            }
        }
        
        internal static string PayByCard {
            get {
                return ResourceManager.GetString("PayByCard", resourceCulture);
            }
        }
        
        internal static string AlertDeleteUser {
            get {
                return ResourceManager.GetString("AlertDeleteUser", resourceCulture);
            }
        }
        
        internal static string Done {
            get {
                return ResourceManager.GetString("Done", resourceCulture);
            }
        }
        
        internal static string Retry {
            get {
                return ResourceManager.GetString("Retry", resourceCulture);
            }
        }
        
        internal static string ProfileWarning {
            get {
                return ResourceManager.GetString("ProfileWarning", resourceCulture);
            }
        }
        
        internal static string TripSettingsDontCallMe {
            get {
                return ResourceManager.GetString("TripSettingsDontCallMe", resourceCulture);
            }
        }
        
        internal static string TripSettingsEmptyTrunk {
            get {
                return ResourceManager.GetString("TripSettingsEmptyTrunk", resourceCulture);
            }
        }
        
        internal static string TripSettingsDontSpeak {
            get {
                return ResourceManager.GetString("TripSettingsDontSpeak", resourceCulture);
            }
        }
        
        internal static string TripSettingsNeedMinivan {
            get {
                return ResourceManager.GetString("TripSettingsNeedMinivan", resourceCulture);
            }
        }
        
        internal static string TripFeedbackTips {
            get {
                return ResourceManager.GetString("TripFeedbackTips", resourceCulture);
            }
        }
        
        internal static string TripSettingsPromo {
            get {
                return ResourceManager.GetString("TripSettingsPromo", resourceCulture);
            }
        }
        
        internal static string TripSettingsPromoShort {
            get {
                return ResourceManager.GetString("TripSettingsPromoShort", resourceCulture);
            }
        }
        
        internal static string OrderWebPageMessageTitle {
            get {
                return ResourceManager.GetString("OrderWebPageMessageTitle", resourceCulture);
            }
        }
        
        internal static string DialogOk {
            get {
                return ResourceManager.GetString("DialogOk", resourceCulture);
            }
        }
        
        internal static string DialogCancel {
            get {
                return ResourceManager.GetString("DialogCancel", resourceCulture);
            }
        }
        
        internal static string WebStartPageSearchLabel {
            get {
                return ResourceManager.GetString("WebStartPageSearchLabel", resourceCulture);
            }
        }
        
        internal static string WebStartPageFindAddressLabel {
            get {
                return ResourceManager.GetString("WebStartPageFindAddressLabel", resourceCulture);
            }
        }
        
        internal static string SettingsSelectLanguage {
            get {
                return ResourceManager.GetString("SettingsSelectLanguage", resourceCulture);
            }
        }
        
        internal static string SettingsAccountsCard {
            get {
                return ResourceManager.GetString("SettingsAccountsCard", resourceCulture);
            }
        }
        
        internal static string SettingsEnglishDriver {
            get {
                return ResourceManager.GetString("SettingsEnglishDriver", resourceCulture);
            }
        }
        
        internal static string SettingsRussianDriver {
            get {
                return ResourceManager.GetString("SettingsRussianDriver", resourceCulture);
            }
        }
        
        internal static string SettingsEnterNumber {
            get {
                return ResourceManager.GetString("SettingsEnterNumber", resourceCulture);
            }
        }
        
        internal static string SettingsNoSms {
            get {
                return ResourceManager.GetString("SettingsNoSms", resourceCulture);
            }
        }
        
        internal static string SettingsSoberDriver {
            get {
                return ResourceManager.GetString("SettingsSoberDriver", resourceCulture);
            }
        }
        
        internal static string SettingsOrder {
            get {
                return ResourceManager.GetString("SettingsOrder", resourceCulture);
            }
        }
        
        internal static string SettingsBelt {
            get {
                return ResourceManager.GetString("SettingsBelt", resourceCulture);
            }
        }
        
        internal static string Delivery {
            get {
                return ResourceManager.GetString("Delivery", resourceCulture);
            }
        }
        
        internal static string IAgreeWith {
            get {
                return ResourceManager.GetString("IAgreeWith", resourceCulture);
            }
        }
        
        internal static string TermsAndConditions {
            get {
                return ResourceManager.GetString("TermsAndConditions", resourceCulture);
            }
        }
        
        internal static string AgreementAlert {
            get {
                return ResourceManager.GetString("AgreementAlert", resourceCulture);
            }
        }
        
        internal static string ConfirmExit {
            get {
                return ResourceManager.GetString("ConfirmExit", resourceCulture);
            }
        }
        
        internal static string PromptEditAddress {
            get {
                return ResourceManager.GetString("PromptEditAddress", resourceCulture);
            }
        }
        
        internal static string EnterAddressFirst {
            get {
                return ResourceManager.GetString("EnterAddressFirst", resourceCulture);
            }
        }
        
        internal static string Cashback {
            get {
                return ResourceManager.GetString("Cashback", resourceCulture);
            }
        }
        
        internal static string Driver {
            get {
                return ResourceManager.GetString("Driver", resourceCulture);
            }
        }
        
        internal static string Call {
            get {
                return ResourceManager.GetString("Call", resourceCulture);
            }
        }
        
        internal static string WriteMessage {
            get {
                return ResourceManager.GetString("WriteMessage", resourceCulture);
            }
        }
        
        internal static string AudioMessage {
            get {
                return ResourceManager.GetString("AudioMessage", resourceCulture);
            }
        }
        
        internal static string ShareTrip {
            get {
                return ResourceManager.GetString("ShareTrip", resourceCulture);
            }
        }
        
        internal static string Comment {
            get {
                return ResourceManager.GetString("Comment", resourceCulture);
            }
        }
        
        internal static string CancelOrder {
            get {
                return ResourceManager.GetString("CancelOrder", resourceCulture);
            }
        }
        
        internal static string AuthorizationMethod {
            get {
                return ResourceManager.GetString("AuthorizationMethod", resourceCulture);
            }
        }
        
        internal static string TripReviewWaiting {
            get {
                return ResourceManager.GetString("TripReviewWaiting", resourceCulture);
            }
        }
        
        internal static string TripReviewDistance {
            get {
                return ResourceManager.GetString("TripReviewDistance", resourceCulture);
            }
        }
        
        internal static string TripReviewPrice {
            get {
                return ResourceManager.GetString("TripReviewPrice", resourceCulture);
            }
        }
        
        internal static string TripReviewStart {
            get {
                return ResourceManager.GetString("TripReviewStart", resourceCulture);
            }
        }
        
        internal static string TripReviewFinish {
            get {
                return ResourceManager.GetString("TripReviewFinish", resourceCulture);
            }
        }
        
        internal static string Taxi {
            get {
                return ResourceManager.GetString("Taxi", resourceCulture);
            }
        }
        
        internal static string WarningWithExclamation {
            get {
                return ResourceManager.GetString("WarningWithExclamation", resourceCulture);
            }
        }
        
        internal static string LocationPermissionRationalMessage {
            get {
                return ResourceManager.GetString("LocationPermissionRationalMessage", resourceCulture);
            }
        }
    }
}

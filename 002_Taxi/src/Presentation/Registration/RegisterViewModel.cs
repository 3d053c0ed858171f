/*
 * Runs the phone-number registration screen. The send command validates the number and shows the
 * authorization-type selectors. Picking a type stores the digits-only number in
 * _phoneNumberToVerify and asks the server for a phone call, an SMS or a Telegram message. The
 * phone-call path polls the server for a confirmation cookie and falls back to SMS when polling
 * runs out. The SMS and Telegram paths show a code entry that is verified once it holds four
 * characters and the agreement is checked. Every successful path ends in ProceedWithCookie, which
 * stores the cookie, loads the user model, optionally orders the ride and leaves the page.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Core;
using FormsControls.Base;
using Taxi.DataAccess;
using Taxi.DeviceFeature;
using Taxi.Messaging;
using Taxi.Messaging.messages;
using Taxi.Model;
using Taxi.Model.ServerModel;
using Taxi.Networking;
using Taxi.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Presentation.Registration
{
    public partial class RegisterUserPage : ContentPage, IAnimationPage, IAppLifecycleAwarePage
    {
        /// <summary>
        /// Moves focus to the page's phone-number entry; the view model itself changes the keyboard
        /// only by sending messenger messages.
        /// </summary>
        private void SetFocusPhoneNumberEntry()
        {
            PhoneNumberEntry.Focus();
        }
    }

    public class RegisterViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Server reply meaning verification has not succeeded; polling and code verification both
        /// compare against it, and polling also returns it itself when its attempts run out.
        /// </summary>
        private const string FailedVerificationResponse = "Wrong";
        private const int DelayBeforeNextScreenMillis = 1000;
        private const string UkrCountryCode = "+380";
        /// <summary>
        /// Maximum number of phone-call polls; with the 5-second wait after each failed poll,
        /// polling gives up after about 50 seconds plus request time.
        /// </summary>
        private const int PhoneVerificationAttemptsThreshold = 10;

        /// <summary>
        /// Accepts +380, then a two-digit code from one of the two lists, then exactly seven
        /// digits: +380501234567 splits into +380, 50 and 1234567 and matches, while +38050123456
        /// has only six trailing digits and fails.
        /// </summary>
        private const string UkrPhoneNumberPattern =
            "^\\+380((39|50|63|66|67|68|73|91|92|93|94|95|96|97|98|99)\\d{7}|(24|32|33|34|35|36|37|38|39|41|43|44|45|46|47|48|49|51|52|53|54|55|56|57|58|59|61|62|63|64|65|69|71|72|74|75|76|77|78|79|81|82|83|84|85|86|87|88|89)\\d{7})$";

        /// <summary>
        /// When false, a successful login also places an order built from the start, finish and
        /// intermediate addresses below; when true, it only signs the user in.
        /// </summary>
        private readonly bool _registerOnly;
        private readonly string _startAddress;
        private readonly string _finishAddress;
        private readonly System.Collections.Generic.IList<string> _intermediateAddresses;
        private readonly TaxiSession _session;
        private readonly UserDataManager _dataManager;
        private readonly IMessenger _messenger;
        private readonly TaxiNavigationStack _navigator;
        private readonly TaxiClient _apiClient;
        private readonly SettingsManager _settings;
        private readonly IAnalytics _analytics;

        private bool _canNavigate = true;
        /// <summary>
        /// Agreement starts checked; while it is unchecked, OnVerificationCodeChanged shows an
        /// alert instead of verifying.
        /// </summary>
        private bool _isAgreementChecked = true;
        /// <summary>
        /// Token source of the current polling loop; every new poll replaces it, and
        /// StopVerifyingPhoneNumber cancels it when the page disappears.
        /// </summary>
        private CancellationTokenSource _phoneVerificationCts;
        /// <summary>
        /// Polls made so far: VerifyPhoneConfirmation resets it and the background loop increments
        /// it, so within one run it stops at 10.
        /// </summary>
        private byte _phoneVerificationAttemptsCount;
        /// <summary>
        /// Digits-only number captured when a type is chosen; verification and page reappearance
        /// use it rather than the live PhoneNumber.
        /// </summary>
        private string _phoneNumberToVerify;

        /// <summary>
        /// Each dependency is optional: a null argument falls back to the shared singleton, a new
        /// FormsMessenger, SettingsManager.Instance or the IAnalytics registered with
        /// DependencyService.
        /// </summary>
        public RegisterViewModel(
            bool registerOnly = false,
            string startAddress = null,
            string finishAddress = null,
            System.Collections.Generic.IList<string> intermediateAddresses = null,
            TaxiSession session = null,
            UserDataManager dataManager = null,
            IMessenger messenger = null,
            TaxiNavigationStack navigator = null,
            TaxiClient apiClient = null,
            SettingsManager settings = null,
            IAnalytics analytics = null)
        {
            _registerOnly = registerOnly;
            _startAddress = startAddress;
            _finishAddress = finishAddress;
            _intermediateAddresses = intermediateAddresses;
            _session = session ?? Singletone<TaxiSession>.Instance;
            _dataManager = dataManager ?? Singletone<UserDataManager>.Instance;
            _messenger = messenger ?? new FormsMessenger();
            _navigator = navigator ?? Singletone<TaxiNavigationStack>.Instance;
            _apiClient = apiClient ?? Singletone<TaxiClient>.Instance;
            _settings = settings ?? SettingsManager.Instance;
            _analytics = analytics ?? DependencyService.Get<IAnalytics>();

            // The city is copied once here; ServicePhone and IsPhoneAuthorizationsAllowed read
            // this copy, while CallService reads the session again each time it runs.
            CurrentCity = _session.CurrentCity;

            SendButtonCommand = new Command(OnSendButtonClicked);
            ServicePhoneClickedCommand = new Command(CallService);
            PhoneNumberFocusedCommand = new Command<bool>(OnPhoneNumberFocusChanged);
            PhoneNumberUnfocusedCommand = new Command<bool>(OnPhoneNumberFocusChanged);
            TermsAndConditionsCommand = new Command(OnTermsAndConditionsClicked);
            // CanNavigate turns _canNavigate off once a pop has started, which disables this
            // command so a second tap cannot pop again.
            BackButtonCommand =
                new Command(obj => OnBackButtonClicked(), canExecute => _canNavigate);
            PhoneCallAuthorizationSelectedCommand = new Command(OnPhoneCallAuthorizationSelected);
            SmsAuthorizationSelectedCommand = new Command(OnSmsAuthorizationSelected);
            TelegramAuthorizationSelectedCommand = new Command(OnTelegramAuthorizationSelected);
            // Finishing the code entry only hides the keyboard; verification starts from
            // OnVerificationCodeChanged.
            VerificationCodeCompletedCommand =
                new Command(() => _messenger.Send(new HideKeyboardMessage((int)FocusFor.VerificationCode)));
        }

        public City CurrentCity { get; set; }
        public string ServicePhone => CurrentCity?.Phone;
        public string PhoneNumber { get; set; }
        public string VerificationCode { get; set; }
        public string InfoMessage { get; set; }
        /// <summary>
        /// Removes the plus signs, e.g. +380501234567 becomes 380501234567; this is the form that
        /// reaches the server calls.
        /// </summary>
        public string DigitsOnlyPhoneNumber => PhoneNumber?.Replace("+", "");
        public EntryState PhoneNumberEntryState { get; set; } = EntryState.Normal;
        public EntryState VerificationCodeEntryState { get; set; } = EntryState.Normal;
        public AuthorizationType SelectedAuthorizationType { get; set; } = AuthorizationType.NotSelected;

        /// <summary>
        /// True only for +380 numbers in a city that allows phone registration; a null PhoneNumber
        /// compares as null and yields false.
        /// </summary>
        public bool IsPhoneAuthorizationsAllowed =>
            PhoneNumber?.StartsWith(UkrCountryCode) == true && CurrentCity.IsRegistrationByPhoneEnabled;

        public bool IsPhoneNumberEntryFocused { get; set; }

        /// <summary>
        /// The length test hides the button while the entry holds only the + prefix; it also hides
        /// once a type is chosen or the selectors are shown.
        /// </summary>
        public bool IsSendButtonVisible =>
            PhoneNumber?.Length > 1 &&
            SelectedAuthorizationType == AuthorizationType.NotSelected &&
            !IsAthorizationTypeSelectorsVisible;

        public bool IsAgreed
        {
            get => _isAgreementChecked;
            set
            {
                if (_isAgreementChecked == value)
                {
                    return;
                }

                _isAgreementChecked = value;
            }
        }

        public bool IsCodeEntryVisible { get; set; }
        public bool IsInfoMessageVisible => !string.IsNullOrEmpty(InfoMessage);
        public bool ShowVerificationLoading { get; set; }
        public bool IsAthorizationTypeSelectorsVisible { get; set; }

        public ICommand ServicePhoneClickedCommand { get; }
        public Command<bool> PhoneNumberFocusedCommand { get; }
        public Command<bool> PhoneNumberUnfocusedCommand { get; }
        public ICommand TermsAndConditionsCommand { get; }
        public ICommand BackButtonCommand { get; }
        public ICommand SendButtonCommand { get; }
        public ICommand PhoneNumberCompletedCommand => SendButtonCommand;
        public ICommand VerificationCodeCompletedCommand { get; }
        public ICommand PhoneCallAuthorizationSelectedCommand { get; }
        public ICommand SmsAuthorizationSelectedCommand { get; }
        public ICommand TelegramAuthorizationSelectedCommand { get; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPhoneNumberFocusChanged(bool focused)
        {
            IsPhoneNumberEntryFocused = focused;
        }

        /// <summary>
        /// Dials the session city's Phonecode; nothing happens while the session has no city.
        /// </summary>
        private void CallService()
        {
            var currentCity = _session.CurrentCity;

            if (currentCity == null)
            {
                return;
            }

            PCLPhoneDialer.DialNumber(currentCity.Phonecode);
        }

        /// <summary>
        /// On focus, an empty entry is seeded with +380; on blur, an entry holding only +380 or +
        /// is cleared, so a bare prefix is not left behind.
        /// </summary>
        internal void OnIsPhoneNumberEntryFocusedChanged()
        {
            if (IsPhoneNumberEntryFocused && string.IsNullOrEmpty(PhoneNumber))
            {
                PhoneNumber = UkrCountryCode;
            }

            if (!IsPhoneNumberEntryFocused)
            {
                if (PhoneNumber == UkrCountryCode || PhoneNumber == "+")
                {
                    PhoneNumber = "";
                }
            }
        }

        /// <summary>
        /// Any edit voids the previous attempt by resetting the selected type, both entry states
        /// and the message. An entry emptied while focused gets + back, so the prefix cannot be
        /// deleted entirely.
        /// </summary>
        internal void OnPhoneNumberChanged()
        {
            SelectedAuthorizationType = AuthorizationType.NotSelected;
            PhoneNumberEntryState = EntryState.Normal;
            VerificationCodeEntryState = EntryState.Normal;
            InfoMessage = "";

            if (string.IsNullOrEmpty(PhoneNumber) && IsPhoneNumberEntryFocused)
            {
                PhoneNumber = "+";
            }
        }

        /// <summary>
        /// Checking the box after a 4-character code was entered for SMS or Telegram starts
        /// verification at once instead of waiting for another code edit.
        /// </summary>
        internal void OnAgreementChanged(bool agreed)
        {
            IsAgreed = agreed;
            if (IsAgreed)
            {
                if (SelectedAuthorizationType == AuthorizationType.Sms ||
                    SelectedAuthorizationType == AuthorizationType.Telegram)
                {
                    if (VerificationCode?.Length == 4)
                    {
                        VerifyCode(_phoneNumberToVerify);
                    }
                }
            }
        }

        /// <summary>
        /// Hides the selectors and captures the number before the request; for NotSelected,
        /// TryRegister only hides the code entry and the selectors.
        /// </summary>
        internal async void OnSelectedAuthorizationTypeChanged()
        {
            IsAthorizationTypeSelectorsVisible = false;
            _phoneNumberToVerify = DigitsOnlyPhoneNumber;
            await TryRegister(_phoneNumberToVerify, SelectedAuthorizationType);
        }

        private void OnTermsAndConditionsClicked()
        {
            Device.OpenUri(new Uri($"https://{_dataManager.CurrentDomain}/oferta/"));
        }

        /// <summary>
        /// Resumes the flow for the selected type: the phone call restarts polling that
        /// OnDisappearing cancelled, NotSelected requests the keyboard for the phone entry, and
        /// Telegram reopens the code entry with its keyboard.
        /// </summary>
        public void OnAppearing()
        {
            switch (SelectedAuthorizationType)
            {
                case AuthorizationType.Phone:
                    VerifyPhoneConfirmation(_phoneNumberToVerify);
                    break;
                case AuthorizationType.NotSelected:
                    _messenger.Send(new ShowKeyboardMessage((int)FocusFor.PhoneNumber));
                    break;
                case AuthorizationType.Telegram:
                    IsCodeEntryVisible = true;
                    _messenger.Send(new ShowKeyboardMessage((int)FocusFor.VerificationCode));
                    break;
            }
        }

        public void OnDisappearing()
        {
            StopVerifyingPhoneNumber();
        }

        /// <summary>
        /// An invalid number only turns the entry red; a valid one shows the type selectors and
        /// hides the keyboard, which also hides the send button through IsSendButtonVisible.
        /// </summary>
        private void OnSendButtonClicked()
        {
            if (!IsPhoneNumberValid(PhoneNumber))
            {
                PhoneNumberEntryState = EntryState.Error;
                return;
            }

            IsAthorizationTypeSelectorsVisible = true;
            _messenger.Send(new HideKeyboardMessage((int)FocusFor.PhoneNumber));
        }

        /// <summary>
        /// Each selector command only sets SelectedAuthorizationType;
        /// OnSelectedAuthorizationTypeChanged reads it and sends the request.
        /// </summary>
        private void OnTelegramAuthorizationSelected()
        {
            SelectedAuthorizationType = AuthorizationType.Telegram;
        }

        private void OnSmsAuthorizationSelected()
        {
            SelectedAuthorizationType = AuthorizationType.Sms;
        }

        private void OnPhoneCallAuthorizationSelected()
        {
            SelectedAuthorizationType = AuthorizationType.Phone;
        }

        /// <summary>
        /// Shows loading around the request. Any exception that reaches this method shows a generic
        /// alert and resets the type to NotSelected; exceptions that TryRegisterWithTelegram
        /// handles never get here.
        /// </summary>
        private async Task TryRegister(string phoneNumber, AuthorizationType authorizationType)
        {
            ShowVerificationLoading = true;
            try
            {
                switch (authorizationType)
                {
                    case AuthorizationType.Phone:
                        await TryRegisterWithPhoneCall(phoneNumber);
                        break;
                    case AuthorizationType.Sms:
                        await TryRegisterWithSms(phoneNumber);
                        break;
                    case AuthorizationType.Telegram:
                        await TryRegisterWithTelegram(phoneNumber);
                        break;
                    case AuthorizationType.NotSelected:
                        IsCodeEntryVisible = false;
                        IsAthorizationTypeSelectorsVisible = false;
                        break;
                }
            }
            catch (System.Exception e)
            {
                await _navigator.DisplayAlertAsync("", AppResources.RequestError, AppResources.DialogOk);
                SelectedAuthorizationType = AuthorizationType.NotSelected;
            }

            ShowVerificationLoading = false;
        }

        /// <summary>
        /// VerifyPhoneConfirmation is async void, so polling is not awaited and this method returns
        /// as soon as the call request succeeds.
        /// </summary>
        private async Task TryRegisterWithPhoneCall(string phoneNumber)
        {
            await _apiClient.SendRegisterViaPhoneCall(phoneNumber);
            InfoMessage = AppResources.RegistrationWeWillCallYou;
            VerifyPhoneConfirmation(phoneNumber);
        }

        /// <summary>
        /// The code entry appears only after the request succeeds; a failed request goes to the
        /// caller's catch.
        /// </summary>
        private async Task TryRegisterWithSms(string phoneNumber)
        {
            await _apiClient.SendRegisterViaSms(phoneNumber);
            InfoMessage = AppResources.RegistrationSmsSent;
            IsCodeEntryVisible = true;
            _messenger.Send(new ShowKeyboardMessage((int)FocusFor.VerificationCode));
        }

        /// <summary>
        /// On UserNotFoundException no code entry is shown: the user is only offered Telegram, and
        /// declining resets the type. A rejected number gets its own alert and a reset. Other
        /// exceptions reach TryRegister.
        /// </summary>
        private async Task TryRegisterWithTelegram(string phoneNumber)
        {
            try
            {
                await _apiClient.SendRegisterViaTelegram(phoneNumber);
                InfoMessage = AppResources.RegistrationTelegramSent;
                IsCodeEntryVisible = true;
                _messenger.Send(new ShowKeyboardMessage((int)FocusFor.VerificationCode));
                await TryOpenTelegram();
            }
            catch (Exceptions.UserNotFoundException)
            {
                if (!await TryOpenTelegram())
                {
                    SelectedAuthorizationType = AuthorizationType.NotSelected;
                }
            }
            catch (Exceptions.IncorrectPhoneNumberException)
            {
                await _navigator.DisplayAlertAsync("", AppResources.RegistrationWrongPhoneNumber,
                    AppResources.DialogOk);
                SelectedAuthorizationType = AuthorizationType.NotSelected;
            }
        }

        /// <summary>
        /// Asks before leaving the app for the bot and returns the answer, so a refusal can reset
        /// the type.
        /// </summary>
        private async Task<bool> TryOpenTelegram()
        {
            var openTelegram = await _navigator.DisplayAlertWithConfirmation(
                AppResources.TelegramNotificationOptionAlert,
                AppResources.TelegramNotificationOptionDialogConfirm,
                AppResources.DialogCancel);

            if (openTelegram)
            {
                Device.OpenUri(new Uri("https://t.me/example_ride_bot/"));
            }

            return openTelegram;
        }

        /// <summary>
        /// Any edit clears the error state and the message. Verification needs at least 4
        /// characters and the agreement; without it, an alert shows, and OnAgreementChanged can
        /// resume later for an exact 4-character code.
        /// </summary>
        public async void OnVerificationCodeChanged()
        {
            VerificationCodeEntryState = EntryState.Normal;
            InfoMessage = "";

            if (VerificationCode.Length < 4)
            {
                return;
            }

            if (!IsAgreed)
            {
                await _navigator.DisplayAlertAsync("", AppResources.AgreementAlert, AppResources.DialogOk);
                return;
            }

            VerifyCode(_phoneNumberToVerify);
        }

        /// <summary>
        /// Navigation is disabled before popping to the root, so the back command cannot run twice
        /// during the transition.
        /// </summary>
        private async void OnBackButtonClicked()
        {
            CanNavigate(false);
            await _navigator.PopToRootAsync();
        }

        /// <summary>
        /// The attempt counter is reset so each resume gets the full polling budget. If polling
        /// ends without a cookie, the flow switches to SMS after a 1.5-second pause so the message
        /// can be read. Cancellation is swallowed because it only means the page was left; a failed
        /// SMS request is shown as an alert.
        /// </summary>
        private async void VerifyPhoneConfirmation(string phoneNumber)
        {
            _phoneVerificationAttemptsCount = 0;
            ShowVerificationLoading = true;
            try
            {
                var cookie = await TryVerifyPhoneNumberConfirmation(phoneNumber);
                if (cookie == FailedVerificationResponse)
                {
                    SelectedAuthorizationType = AuthorizationType.Sms;
                    ShowVerificationLoading = false;
                    InfoMessage = AppResources.RegistrationFailedVerifyPhone;
                    await Task.Delay(TimeSpan.FromSeconds(1.5));
                    await TryRegisterWithSms(phoneNumber);
                    return;
                }

                InfoMessage = "";
                // ProceedWithCookie is async void, so this method returns while login continues.
                ProceedWithCookie(cookie);
            }
            catch (TaskCanceledException)
            {
            }
            catch (System.Exception e)
            {
                await _navigator.DisplayAlertAsync("", AppResources.RequestError, AppResources.DialogOk);
            }
        }

        /// <summary>
        /// Links the background loop to an awaitable result. The TaskCompletionSource receives the
        /// first cookie that is not a failure, FailedVerificationResponse after the attempt limit,
        /// or cancellation, which VerifyPhoneConfirmation sees as TaskCanceledException.
        /// </summary>
        private async Task<string> TryVerifyPhoneNumberConfirmation(string phoneNumber)
        {
            // Each poll reads its own token source, so a later poll's source never keeps it going.
            var cts = _phoneVerificationCts = new CancellationTokenSource();
            var tcs = new TaskCompletionSource<string>();
            // The token given to Task.Run only prevents a start that is already cancelled; once
            // the loop runs, it checks cts itself before each poll.
            Task.Run(async () =>
            {
                while (!cts.IsCancellationRequested &&
                       _phoneVerificationAttemptsCount < PhoneVerificationAttemptsThreshold)
                {
                    try
                    {
                        var cookie = await _apiClient.CheckUserVerificationByPhoneCall(phoneNumber);
                        if (cookie != FailedVerificationResponse)
                        {
                            tcs.TrySetResult(cookie);
                            break;
                        }
                    }
                    catch (System.Exception e)
                    {
                        // A request error is counted below like a failure response.
                    }

                    // Failure responses and request errors alike count toward the threshold and
                    // wait before the next try.
                    _phoneVerificationAttemptsCount++;
                    // The delay does not get the token, so a cancellation is noticed at the next
                    // loop check, up to 5 seconds later.
                    await Task.Delay(TimeSpan.FromSeconds(5));
                }

                // Cancellation wins over the attempt limit. After a success, the call made here
                // does nothing, because the result is already set.
                if (cts.IsCancellationRequested)
                {
                    tcs.TrySetCanceled();
                }
                else
                {
                    tcs.TrySetResult(FailedVerificationResponse);
                }
            }, cts.Token);

            return await tcs.Task;
        }

        /// <summary>
        /// Sends the stored number with the current code. A FailedVerificationResponse reply turns
        /// the code entry red and shows a message; any other reply is the login cookie. Telegram
        /// logins also record the bot as the notification type.
        /// </summary>
        private async void VerifyCode(string phoneNumber)
        {
            ShowVerificationLoading = true;
            try
            {
                var result = await _apiClient.RegisterWithVerificationCode(phoneNumber, VerificationCode);
                if (result == FailedVerificationResponse)
                {
                    VerificationCodeEntryState = EntryState.Error;
                    InfoMessage = AppResources.RegistrationWrongSms;
                }
                else
                {
                    VerificationCodeEntryState = EntryState.Success;
                    if (SelectedAuthorizationType == AuthorizationType.Telegram)
                    {
                        _dataManager.NotificationType = (int)NotificationType.TelegramBot;
                    }

                    ProceedWithCookie(result);
                }
            }
            catch (System.Exception e)
            {
                await _navigator.DisplayAlertAsync("", AppResources.RequestError, AppResources.DialogOk);
            }

            ShowVerificationLoading = false;
        }

        /// <summary>
        /// The cookie must be stored before GetUserModelAsync so that the request is authenticated.
        /// The ride order is started without awaiting it, and after a one-second pause the page is
        /// popped and login is broadcast. If the user model cannot be fetched, an alert says so and
        /// the page stays.
        /// </summary>
        private async void ProceedWithCookie(string cookie)
        {
            _dataManager.Cookie = cookie;
            try
            {
                _session.UserModel = await _apiClient.GetUserModelAsync();
            }
            catch (System.Exception e)
            {
                await _navigator.DisplayAlertAsync("", AppResources.RequestError, AppResources.DialogOk);
                return;
            }
            if (!_registerOnly)
            {
                RequestRide();
            }

            // Back stays disabled during the one-second pause, so the user cannot pop the page
            // while the automatic pop is pending.
            CanNavigate(false);
            await Task.Delay(DelayBeforeNextScreenMillis);
            await _navigator.PopAsync();
            _messenger.Send(new LoggedInMessage());
        }

        /// <summary>
        /// Orders a ride from the stored addresses. A timed ride clears the time flag and the
        /// session's order data. An immediate one replaces the cached user model with a copy whose
        /// only order is the new one in Search status, and announces it. Both log analytics with
        /// the order id; a failure only shows an alert.
        /// </summary>
        private async void RequestRide()
        {
            try
            {
                // The flag is read before the await, so the branch below follows the setting as it
                // was when the order was sent.
                var timeSelected = _settings.TimeSelected;
                var orderId = await _apiClient.MakeOrderAsync(_startAddress, _finishAddress, null, false,
                    _intermediateAddresses);
                _messenger.Send(new SuccessfulRideRequestMessage(orderId));
                if (timeSelected)
                {
                    _settings.TimeSelected = false;
                    _session.CleanOrderSessionData();
                    _analytics.LogViewItemEvent(AnalyticsTaxiEvent.RIDE_ON_TIME_REQUESTED.ToString(), orderId);
                }
                else
                {
                    var order = new OrderInfo
                    {
                        CurrentOrderId = orderId,
                        CurrentStatus = UserStatus.Search
                    };
                    _session.UserModel = new UserModel(_session.UserModel) {Orders = new System.Collections.Generic.List<OrderInfo> {order}};
                    _messenger.Send(new UserModelChangedInCache());
                    _analytics.LogViewItemEvent(AnalyticsTaxiEvent.RIDE_REQUESTED.ToString(), orderId);
                }
            }
            catch (System.Exception e)
            {
                await _navigator.DisplayAlertAsync("", AppResources.RequestError, AppResources.DialogOk);
            }
        }

        /// <summary>
        /// ChangeCanExecute makes bindings query the back command's canExecute again, and that
        /// reads _canNavigate.
        /// </summary>
        private void CanNavigate(bool navigationEnabled)
        {
            _canNavigate = navigationEnabled;
            ((Command) BackButtonCommand).ChangeCanExecute();
        }

        /// <summary>
        /// +380 numbers must match the full pattern. Any other number needs only 4 to 12
        /// characters, plus included: +4412345678 has 11 and passes, while +12 has 3 and fails.
        /// </summary>
        private bool IsPhoneNumberValid(string phoneNumber)
        {
            if (phoneNumber.StartsWith(UkrCountryCode))
            {
                return Regex.IsMatch(phoneNumber, UkrPhoneNumberPattern);
            }

            var phoneNumberLength = phoneNumber?.Length ?? 0;
            return phoneNumberLength >= 4 && phoneNumberLength <= 12;
        }

        /// <summary>
        /// Cancels the current poll if one has started; the loop notices at its next check.
        /// </summary>
        private void StopVerifyingPhoneNumber()
        {
            _phoneVerificationCts?.Cancel(false);
        }
    }
}

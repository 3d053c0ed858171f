/*
 * Backs the bottom sheet that shows the driver of one of several active orders and, after a trip,
 * a review step with rating, tip and feedback options. Orders and SelectedOrderIndex pick
 * CurrentOrder, and the driver fields and button visibilities derive from it; the Fody attribute
 * weaves change notifications into the setters and calls the On...Changed hooks by convention.
 * Review values depend on the TripReviews dictionary, so they are raised by hand. OnOrdersChanged
 * fills TripReviews with receipts for orders awaiting feedback and switches the sheet to Review;
 * the rating, tip and option commands edit the current receipt, and OnSendFeedbackClicked posts it
 * and drops the order. Init subscribes to sheet-collapse messages and Dispose removes that
 * subscription.
 */
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Taxi.DataAccess;
using Taxi.DeviceFeature;
using Taxi.Diagnostics;
using Taxi.Helpers;
using Taxi.Messaging;
using Taxi.Messaging.messages;
using Taxi.Model;
using Taxi.Model.ServerModel;
using Taxi.Networking;
using Taxi.Resx;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Plugin.Share;
using Plugin.Share.Abstractions;

namespace Taxi.Presentation.Main.DriverInfoBottomMenu
{
    [AddINotifyPropertyChangedInterfaceAttribute]
    public class DriverInfoBottomMenuViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Id of the extra "other" option appended to every fetched feedback list; choosing it
        /// opens the feedback page instead of only toggling the option.
        /// </summary>
        private const string OtherFeedbackOptionId = "-999";
        private readonly TaxiClient _taxiClient;

        private readonly TaxiSession _session;
        private readonly UserDataManager _dataManager;
        private readonly TaxiNavigationStack _navigator;
        private readonly IMessenger _messenger;
        private readonly WebViewUriBuilder _webViewUriBuilder;

        private int selectedOrderIndex;
        private IList<OrderInfo> orders;

        private bool _canNavigate = true;
        private OrderInfoMenuState currentViewState;

        private int selectedStarsAmount;
        /// <summary>
        /// -1 means no tip is chosen; OnTipClicked returns to -1 when the selected index is tapped
        /// again.
        /// </summary>
        private int selectedTipIndex = -1;
        private IList<FeedbackOptionModel> tripFeedbackOptions;
        private readonly Lazy<ICustomTabs> _androidCustomTabs = new Lazy<ICustomTabs>(() => DependencyService.Get<ICustomTabs>());
        bool isSendingReviewInProgress;

        ICustomTabs AndroidCustomTabs => _androidCustomTabs.Value;

        /// <summary>
        /// Receipts keyed by order id, one per order awaiting feedback: OnOrdersChanged adds them
        /// and OnSendFeedbackClicked removes each one once its review is sent. CurrentTripReview
        /// and every review visibility flag read from here.
        /// </summary>
        public IDictionary<string, ReceiptInfo> TripReviews = new Dictionary<string, ReceiptInfo>();

        /// <summary>
        /// Each dependency left null falls back to the shared singleton or a fresh instance, so
        /// callers may pass their own. Only VoiceMessageCommand gets a CanExecute predicate, tied
        /// to _canNavigate.
        /// </summary>
        public DriverInfoBottomMenuViewModel(IList<OrderInfo> orders, TaxiClient taxiClient = null, TaxiSession session = null, UserDataManager dataManager = null, TaxiNavigationStack navigator = null, IMessenger messanger = null, WebViewUriBuilder webViewUriBuilder = null)
        {
            _taxiClient = taxiClient ?? Core.Singletone<TaxiClient>.Instance;
            _session = session ?? Core.Singletone<TaxiSession>.Instance;
            _dataManager = dataManager ?? Core.Singletone<UserDataManager>.Instance;
            _navigator = navigator ?? Core.Singletone<TaxiNavigationStack>.Instance;
            _messenger = messanger ?? new FormsMessenger();
            _webViewUriBuilder = webViewUriBuilder ?? new WebViewUriBuilder();

            Orders = orders;

            CallDriverCommand = new Command(OnCallToDriver);
            MessageToDriverCommand = new Command(OnMessageToDriver);
            VoiceMessageCommand = new Command(OnVoiceMessageToDriver, () => _canNavigate);
            ShareTripCommand = new Command(OnShareTrip);
            AddCommentButtonCommand = new Command(OnAddCommentClicked);
            NextDriverCommand = new Command(OnNextDriverClicked);
            PrevDriverCommand = new Command(OnPrevDriverClicked);
            CancelOrderCommand = new Command(OnCancelOrderClicked);
            PayByCardCommand = new Command(OnPayByCardClicked);

            SelectRatingCommand = new Command<int>(OnRatingClicked);
            SelectTipCommand = new Command<int>(OnTipClicked);
            SelectFeedbackOptionCommand = new Command<FeedbackOptionModel>(OnFeedbackOptionClicked);
            SendFeedbackCommand = new Command(OnSendFeedbackClicked);
        }

        // Несколько заявок
        public int SelectedOrderIndex
        {
            get => selectedOrderIndex;
            set
            {
                if (selectedOrderIndex == value)
                {
                    return;
                }

                // The woven change notification and the OnSelectedOrderIndexChanged hook follow
                // this assignment; the equality check above skips them for an unchanged value.
                selectedOrderIndex = value;
            }
        }

        public IList<OrderInfo> Orders
        {
            get => orders;
            set
            {
                if (Equals(orders, value))
                {
                    return;
                }

                orders = value;
            }
        }

        public bool IsMultiOrder => Orders?.Count > 1;
        /// <summary>
        /// Null when there are no orders or the index lies past the end, e.g. index 2 with two
        /// orders; every driver and review property derived from it then yields null or false.
        /// </summary>
        public OrderInfo CurrentOrder =>
            Orders is null || SelectedOrderIndex >= Orders.Count()
            ? null
            : Orders[SelectedOrderIndex];

        /// <summary>
        /// NotSet when there is no current order, which OnCurrentOrderStatusChanged ignores.
        /// </summary>
        public UserStatus CurrentOrderStatus => CurrentOrder?.CurrentStatus ?? UserStatus.NotSet;

        public string CurrentOrderId => CurrentOrder?.CurrentOrderId;

        public DriverModel Driver => CurrentOrder?.Driver;
        public string DriverName => Driver?.DriverName;
        public string CarName => Driver?.Auto;
        public string CarNumber => Driver?.CarNumber;
        public string Car => Driver?.Car;
        public string DriverImageUrl => Driver?.DriverImageUrl;

        public string Comment => CurrentOrder?.Comment;
        public bool IsAddCommentButtonVisible => string.IsNullOrEmpty(Comment);

        /// <summary>
        /// Call and message buttons appear only once a driver name is known and never while the
        /// trip is being reviewed.
        /// </summary>
        public bool IsCommunicationButtonsAvailable => !string.IsNullOrEmpty(DriverName) && !IsTripReviewAvailable;
        /// <summary>
        /// Cancelling is hidden once the client is in the car and during review.
        /// </summary>
        public bool IsCancelButtonAvailable => CurrentOrderStatus != UserStatus.ClientInCar && !IsTripReviewAvailable;

        /// <summary>
        /// Null when there is no current order or its receipt has not been fetched, which switches
        /// off every review element in the sheet.
        /// </summary>
        public ReceiptInfo CurrentTripReview
        {
            get
            {
                if (CurrentOrderId == null)
                {
                    return null;
                }

                if (!TripReviews.ContainsKey(CurrentOrderId))
                {
                    return null;
                }

                return TripReviews[CurrentOrderId];
            }
        }

        public int SelectedStarsAmount
        {
            get => selectedStarsAmount;
            set
            {
                if (selectedStarsAmount == value)
                {
                    return;
                }

                selectedStarsAmount = value;
            }
        }

        public int SelectedTipIndex
        {
            get => selectedTipIndex;
            set
            {
                if (selectedTipIndex == value)
                {
                    return;
                }

                selectedTipIndex = value;
            }
        }

        public bool IsTripReviewAvailable => CurrentTripReview != null;
        public bool IsTipsVisible => IsTripReviewAvailable;
        public bool IsPayByCardButtonVisible => CurrentTripReview != null && CurrentTripReview.IsNotPaid;
        public bool IsSendFeedbackButtonVisible => IsTripReviewAvailable && !IsSendingReviewInProgress;
        /// <summary>
        /// Ratings of 1 or 2 show the "what went wrong" options; 0 means not rated yet and 3 is the
        /// top rating handled in OnRatingClicked.
        /// </summary>
        public bool IsTripFeedbackOptionsVisible => SelectedStarsAmount > 0 && SelectedStarsAmount < 3;
        /// <summary>
        /// Trip statistics give way to the feedback options for low ratings, e.g. 2 stars hides
        /// them and 3 stars shows them.
        /// </summary>
        public bool IsTripStatisticsVisible => IsTripReviewAvailable && !IsTripFeedbackOptionsVisible;

        public IList<FeedbackOptionModel> TripFeedbackOptions
        {
            get => tripFeedbackOptions;
            private set
            {
                if (Equals(tripFeedbackOptions, value))
                {
                    return;
                }

                tripFeedbackOptions = value;
            }
        }

        public bool IsSendingReviewInProgress
        {
            get => isSendingReviewInProgress;
            set
            {
                if (isSendingReviewInProgress == value)
                {
                    return;
                }

                isSendingReviewInProgress = value;
            }
        }

        public OrderInfoMenuState CurrentViewState
        {
            get => currentViewState;
            set
            {
                if (currentViewState == value)
                {
                    return;
                }

                currentViewState = value;
            }
        }

        public Command CallDriverCommand { get; }
        public Command MessageToDriverCommand { get; }
        public Command VoiceMessageCommand { get; }
        public Command ShareTripCommand { get; }

        public Command AddCommentButtonCommand { get; }
        public Command NextDriverCommand { get; }
        public Command PrevDriverCommand { get; }
        public Command CancelOrderCommand { get; }
        public Command PayByCardCommand { get; }

        public Command<int> SelectRatingCommand { get; }
        public Command<int> SelectTipCommand { get; }
        public Command<FeedbackOptionModel> SelectFeedbackOptionCommand { get; }
        public Command SendFeedbackCommand { get; }

        public event PropertyChangedEventHandler PropertyChanged;
        public void Init()
        {
            // While a review is showing, collapsing the sheet sends the feedback as it stands; the
            // in-progress flag in OnSendFeedbackClicked stops a second send.
            _messenger.Subscribe<BottomSheetMenuStateChangedMessage>(this, (sender, message) =>
            {
                if (IsTripReviewAvailable && message.IsCollapsed)
                {
                    OnSendFeedbackClicked();
                }
            });
        }
        public void Dispose()
        {
            _messenger.Unsubscribe<BottomSheetMenuStateChangedMessage>(this);
        }
        public void OnCurrentOrderStatusChanged()
        {
            // Only DriverFound and ClientInCar map to a view state; any other status leaves
            // CurrentViewState unchanged.
            switch (CurrentOrderStatus)
            {
                case UserStatus.DriverFound:
                case UserStatus.ClientInCar:
                    CurrentViewState = CurrentOrderStatus == UserStatus.DriverFound ? OrderInfoMenuState.DriverFound : OrderInfoMenuState.ClientInCar;
                    break;
            }
        }

        public void OnSelectedOrderIndexChanged()
        {
            if (CurrentOrder == null)
            {
                return;
            }

            // Asks the map web view to highlight the chosen order's driver, passing the order
            // status as its int value.
            var script = Scripts.SelectDriverJavaScript(CurrentOrder.CurrentOrderId, (int)CurrentOrder.CurrentStatus);
            ExecuteJavaScriptOnView(script);
        }

        public async void OnOrdersChanged()
        {
            // Clamps a stale index after the list shrank: with two orders and index 3, 3 > 1
            // resets it to 0. With a null list the bound becomes 0, so any positive index resets.
            if (SelectedOrderIndex > (Orders?.Count - 1 ?? 0))
            {
                SelectedOrderIndex = 0;
            }

            if (Orders == null)
            {
                return;
            }

            // Returns early unless at least one order awaits feedback.
            if (!Orders.Any(o => o.CurrentStatus == UserStatus.OrderRequiresFeedback))
            {
                return;
            }

            try
            {
                foreach (var order in Orders)
                {
                    // Only orders that need feedback are reviewed, and those that already have a
                    // review are skipped, so repeated calls do not fetch again.
                    if (order.CurrentStatus != UserStatus.OrderRequiresFeedback || !(bool)!TripReviews?.ContainsKey(order.CurrentOrderId))
                    {
                        continue;
                    }

                    // Each order gets its own receipt and its own copy of the feedback list,
                    // extended with the "other" option before being attached to the receipt.
                    var reviewInfo = await _taxiClient.GetReceipt(_dataManager.Cookie, order.CurrentOrderId);
                    var feedbackOptions = await _taxiClient.GetFeedbackOptionsListAsync();
                    feedbackOptions.Add(new FeedbackOptionModel(OtherFeedbackOptionId, AppResources.WhatWasWrongOtherOption));
                    reviewInfo.SetFeedbackOptions(feedbackOptions);
                    TripReviews[order.CurrentOrderId] = reviewInfo;
                }

                // Only when the selected order got a review is the sheet expanded and switched to
                // the Review state.
                if (IsTripReviewAvailable)
                {
                    _messenger.Send(new BottomSheetMenuExpandMessage());
                    CurrentViewState = OrderInfoMenuState.Review;
                }

                // Raised once, after every receipt is stored, so bindings see the finished
                // dictionary.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentTripReview)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsTripReviewAvailable)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSendFeedbackButtonVisible)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsTipsVisible)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsPayByCardButtonVisible)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsCancelButtonAvailable)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsCommunicationButtonsAvailable)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAddCommentButtonVisible)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsTripStatisticsVisible)));

            }
            catch (Exception ex)
            {
                // A failed fetch stops the loop: reviews stored before it stay in TripReviews, the
                // notifications above are skipped, and the user sees the generic request error.
                Logger.TrackError(ex);
                await _navigator.DisplayAlertAsync(string.Empty, AppResources.RequestError, AppResources.DialogOk);
            }


        }


        /// <summary>
        /// Moves to the next index and wraps from the last back to 0: with three orders, index 2
        /// becomes 0.
        /// </summary>
        private void OnPrevDriverClicked()
        {
            var nextIndex = SelectedOrderIndex + 1;
            if (nextIndex > Orders.Count - 1)
            {
                nextIndex = 0;
            }

            SelectedOrderIndex = nextIndex;
        }

        /// <summary>
        /// Moves to the previous index and wraps from 0 to the last: with three orders, index 0
        /// becomes 2. OnSendFeedbackClicked also calls this to move on after a review.
        /// </summary>
        private void OnNextDriverClicked()
        {
            var prevIndex = SelectedOrderIndex - 1;
            if (prevIndex < 0)
            {
                prevIndex = Orders.Count - 1;
            }

            SelectedOrderIndex = prevIndex;
        }

        private void OnCallToDriver()
        {
            // The number is trimmed, and nothing is dialed when it is missing or empty.
            var phoneNumber = CurrentOrder?.Driver?.PhoneNumber?.Trim();
            if (!string.IsNullOrEmpty(phoneNumber))
            {
                PCLPhoneDialer.DialNumber(phoneNumber);
            }
        }

        private void OnMessageToDriver()
        {
            // The sheet is collapsed before the web view is told to open the chat.
            _messenger.Send(new BottomSheetMenuCollapseMessage());
            _messenger.Send(new EvaluateJavaScriptMessage(Scripts.ShowChatV2()));
        }

        private async void OnVoiceMessageToDriver()
        {
            // The microphone permission is checked only on Android; on other platforms the dialog
            // opens straight away.
            if (Device.RuntimePlatform == "Android" && !await CheckForMicPermission())
            {
                return;
            }

            // The voice command is disabled while the audio dialog is open and enabled again after
            // it closes.
            CanNavigate(false);
            var orderId = CurrentOrder.CurrentOrderId;
            await _navigator.DisplayAudioMessageDialogAsync(orderId);
            CanNavigate(true);
        }

        private void OnShareTrip()
        {
            // Sharing needs platform support and a share link on the current order; without either
            // it silently does nothing.
            if (!CrossShare.IsSupported)
            {
                return;
            }

            var link = CurrentOrder?.ShareLink;
            if (string.IsNullOrEmpty(link))
            {
                return;
            }

            var message = new ShareMessage
            {
                Title = AppResources.ShareTripTitle,
                Text = AppResources.ShareTripMessage + "\n" + link,
            };

            CrossShare.Current.Share(message);
        }

        private async void OnAddCommentClicked()
        {
            // The prompt result is sent as entered; only the request is guarded, and its failure
            // shows the generic error alert.
            var comment = await _navigator.DisplayPromptAsync(AppResources.Comment);
            try
            {
                await _taxiClient.AddRideCommentAsync(CurrentOrder?.CurrentOrderId, comment);
            }
            catch (Exception)
            {
                await _navigator.DisplayAlertAsync(string.Empty, AppResources.RequestError, AppResources.DialogOk);
            }
        }
        private void OnCancelOrderClicked()
        {
            // Cancelling goes out as a message flagged as manual, with the current order's id.
            _messenger.Send(new CancelOrderMessage(CurrentOrder?.CurrentOrderId, manualCancel: true));
        }

        private async void OnPayByCardClicked(object obj)
        {
            CanNavigate(false);

            // The payment URI carries the current order id and the tip index stored on its
            // receipt.
            var uri = _webViewUriBuilder.GetPayByCardUri(CurrentOrderId, CurrentTripReview.SelectedTip).ToString();
            await _navigator.ShowPaymentPageAsync(uri);
            // Повторный запрос квитанции для обновления доступности кнопки оплаты картой
            await refetchCurrentOrederReceipt();

            CanNavigate(true);
        }

        /// <summary>
        /// Only IsNotPaid is copied into the stored receipt, so the rating, tip and options chosen
        /// so far are kept. A failure is only logged, and the pay button keeps its old state.
        /// </summary>
        private async Task refetchCurrentOrederReceipt()
        {
            try
            {
                var receiptData = await _taxiClient.GetReceipt(_dataManager.Cookie, CurrentOrderId);
                CurrentTripReview.IsNotPaid = receiptData.IsNotPaid;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsPayByCardButtonVisible)));
            }
            catch (Exception ex)
            {
                Logger.TrackError(ex);
            }
        }

        private void OnRatingClicked(int starsAmount)
        {
            // Below 3 stars, e.g. 2, the state becomes ReviewWithFeedback and the options appear
            // through IsTripFeedbackOptionsVisible. At 3 the state becomes ReviewTopRated and
            // earlier complaints are cleared.
            CurrentTripReview?.SelectRating(starsAmount);
            SelectedStarsAmount = starsAmount;
            if (starsAmount < 3)
            {
                CurrentViewState = OrderInfoMenuState.ReviewWithFeedback;
            }

            if (starsAmount == 3)
            {
                CurrentViewState = OrderInfoMenuState.ReviewTopRated;
                CurrentTripReview?.ResetSelectedFeedbackOptions();
            }
        }

        private void OnTipClicked(int tipIndex)
        {
            // Tapping the selected tip again clears it: with index 1 selected, tapping 1 gives -1
            // and tapping 2 gives 2. The receipt receives the result.
            SelectedTipIndex = SelectedTipIndex != tipIndex ? tipIndex : -1;
            CurrentTripReview?.SelectTip(SelectedTipIndex);
        }

        private async void OnFeedbackOptionClicked(FeedbackOptionModel feedbackOption)
        {
            // Ordinary options only toggle. For the "other" option the feedback page decides: a
            // true result sends the review at once, anything else unselects the option again.
            feedbackOption.IsSelected = !feedbackOption.IsSelected;

            if (feedbackOption.Id == OtherFeedbackOptionId)
            {
                if (await _navigator.ShowFeedbackPageAsync())
                {
                    OnSendFeedbackClicked();
                }
                else
                {
                    feedbackOption.IsSelected = false;
                }
            }
        }

        private async void OnSendFeedbackClicked()
        {
            // A send already under way (the sheet collapsed during it) is not repeated.
            if (IsSendingReviewInProgress) return;
            // The flag is cleared at the end whether or not sending failed, because the catch does
            // not return; it also hides the send button meanwhile.
            IsSendingReviewInProgress = true;
            try
            {
                if (SelectedStarsAmount == 3)
                {
                    // Counts rides rated with the top rating in the stored user data.
                    _dataManager.TopRatedRidesAmount++;
                }

                // The values sent are those stored on the receipt, not SelectedStarsAmount and
                // SelectedTipIndex.
                var ratingStars = CurrentTripReview.SelectedRating;
                var tipIndex = CurrentTripReview.SelectedTip;
                var complaints = CurrentTripReview.GetSelectedFeedbackOptions();
                await _taxiClient.SendFeedback(ratingStars, tipIndex, complaints);
                try
                {
                    // Removes the reviewed order from the session. Any failure here is swallowed
                    // so the feedback flow still goes on.
                    TripReviews.Remove(CurrentOrderId);
                    _session.UserModel.Orders.Remove(CurrentOrder);
                }
                catch
                {
                    // ignored
                }

                // The review-derived values changed with TripReviews, which Fody cannot track, so
                // every binding is refreshed.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));

                // With no reviews left the sheet collapses; otherwise the selection moves through
                // OnNextDriverClicked.
                if (TripReviews.Count == 0)
                {


                    _messenger.Send(new BottomSheetMenuCollapseMessage());

                }
                else
                {
                    OnNextDriverClicked();
                }
            }
            catch (Exception)
            {
                // A failed send keeps the receipt in TripReviews and shows the generic request
                // error.
                await _navigator.DisplayAlertAsync(string.Empty, AppResources.RequestError, AppResources.DialogOk);
            }

            IsSendingReviewInProgress = false;
        }

        /// <summary>
        /// Sets the flag read by VoiceMessageCommand's predicate and asks both commands to requery
        /// whether they can execute.
        /// </summary>
        private void CanNavigate(bool value)
        {
            _canNavigate = value;
            VoiceMessageCommand.ChangeCanExecute();
            PayByCardCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Returns true at once if already granted; otherwise it asks, and if the platform says a
        /// rationale should be shown, it explains and asks once more. Any exception counts as
        /// denied.
        /// </summary>
        private async Task<bool> CheckForMicPermission()
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Microphone);

                if (status == PermissionStatus.Granted)
                {
                    return true;
                }

                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Microphone);

                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Microphone))
                {
                    await _navigator.DisplayAlertAsync(string.Empty, AppResources.MicPermissionRational, AppResources.DialogOk);
                    results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Microphone);
                }

                return results.ContainsKey(Permission.Microphone) && results[Permission.Microphone] == PermissionStatus.Granted;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void ExecuteJavaScriptOnView(string script)
        {
            // Goes through MessagingCenter directly with this view model as sender under the
            // EvaluateJavaScript key, unlike OnMessageToDriver, which uses _messenger.
            MessagingCenter.Send(this, MessageKeys.EvaluateJavaScript, script);
        }
    }
}

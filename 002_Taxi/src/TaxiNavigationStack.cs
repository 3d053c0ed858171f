/*
 * Wraps the main page's Xamarin.Forms navigation and Rg.Plugins popup navigation in one shared
 * instance, so callers can push and pop pages, show alerts and open app screens whose URLs come
 * from the session, user-data and client singletons. The void-returning methods post their work
 * with Device.BeginInvokeOnMainThread, so callers cannot await them, while the Task-returning ones
 * run where they are called. The dialog-style methods turn a page or popup event into an awaited
 * result through a TaskCompletionSource, then dismiss the view and unsubscribe in a finally block.
 * _promptPopup is the only state kept between calls, and it stops a second prompt from opening
 * while one is shown.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Taxi.Views;
using Xamarin.Forms;
using Taxi.Networking;
using Taxi.DataAccess;
using Taxi.Presentation.Payment;
using Taxi.Presentation.Registration;
using Taxi.DeviceFeature;
using Taxi.Resx;
using Xamarin.Essentials;
using Taxi.Helpers;
using Taxi.Diagnostics;
using Taxi.Presentation.AudioMessage;

namespace Taxi
{
    public class TaxiNavigationStack : Core.Singletone<TaxiNavigationStack>
    {
        /// <summary>
        /// Non-null only while a prompt opened by DisplayPromptAsync is on screen; the method
        /// checks it to refuse a second prompt.
        /// </summary>
        PromptPopup _promptPopup;

        /// <summary>
        /// Resolved from DependencyService on first use only, which happens in ShowPaymentPageAsync
        /// and only on Android, because the &amp;&amp; check stops there on other platforms.
        /// </summary>
        readonly Lazy<ICustomTabs> _androidCustomTabs = new Lazy<ICustomTabs>(() =>
        {
            return Xamarin.Forms.DependencyService.Get<ICustomTabs>();
        });

        ICustomTabs AndroidCustomTabs
        {
            get
            {
                return _androidCustomTabs.Value;
            }
        }

        /// <summary>
        /// The tariffs URL is built from the current city's domain, and the page is pushed on the
        /// main thread after this method has already returned.
        /// </summary>
        public void ShowTariffsPageAsync()
        {
            var webpage = new WebPage(TaxiQueryBuilder.GetTariffsUri(Core.Singletone<TaxiSession>.Instance.CurrentCity.Domain), AppResources.show_tariffs_title);
            PushPageAsync(webpage);
        }

        /// <summary>
        /// Gives a page its own navigation bar, with white bar text, when it is shown modally.
        /// </summary>
        NavigationPage CreateNavigationPage(Page rootPage)
        {
            return new NavigationPage(rootPage)
                       {
                           BarTextColor = Color.White
                       };
        }

        /// <summary>
        /// Awaits the push directly, unlike PushPageAsync, so the caller can run later steps after
        /// the page is on the stack.
        /// </summary>
        public async Task PushAsync(Page page, bool animated = true)
        {
            await Application.Current.MainPage.Navigation.PushAsync(page, animated);
        }

        public void PushPageAsync(Page page, bool animated = true)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.Navigation.PushAsync(page, animated);
            });
        }

        /// <summary>
        /// Pops only when something sits above the root, so calling this on the root page does
        /// nothing.
        /// </summary>
        public async Task PopAsync(bool animated = true)
        {
            if (Application.Current.MainPage.Navigation.NavigationStack.Count > 1)
            {
                await Application.Current.MainPage.Navigation.PopAsync(animated);
            }
        }

        public void PopPageAsync(bool animated = true)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.Navigation.PopAsync(animated);
            });
        }

        public async Task PushModalAsync(Page page, bool animated = true)
        {
            await Application.Current.MainPage.Navigation.PushModalAsync(page, animated);
        }

        /// <summary>
        /// Same guard for the modal stack: with no modal page shown, it returns without popping.
        /// </summary>
        public async Task PopModalAsync(bool animated = true)
        {
            if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
            {
                await Application.Current.MainPage.Navigation.PopModalAsync(animated);
            }
        }

        public async Task PopToRootAsync(bool animated = true)
        {
            await Application.Current.MainPage.Navigation.PopToRootAsync(animated);
        }

        /// <summary>
        /// The alert is posted to the main thread and not awaited, so the caller cannot tell when
        /// it is dismissed; DisplayAlertAsync lets the caller wait.
        /// </summary>
        public void DisplayAlert(string header = "", string message = "", string cancelButton = "")
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(header, message, cancelButton);
            });
        }

        public Task DisplayAlertAsync(string header = "", string message = "", string cancelButton = "")
        {
            return Application.Current.MainPage.DisplayAlert(header, message, cancelButton);
        }

        /// <summary>
        /// Resolves true when the accept button is tapped and false for cancel.
        /// </summary>
        public Task<bool> DisplayAlertWithConfirmation(string message, string accept, string cancel, string header = "")
        {
            return Application.Current.MainPage.DisplayAlert(header, message, accept, cancel);
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            return Application.Current.MainPage.DisplayActionSheet(title, cancel, destruction, buttons);
        }

        public async Task NavigateToRegister(bool registerOnly, string startAddress = null, string finishAddress = null)
        {
            var page = new RegisterUserPage(registerOnly, startAddress, finishAddress);
            await PushAsync(page);
        }

        public async Task NavigateToAccount()
        {
            // The top-up URI is built from the stored user cookie, and its absolute string is
            // opened in a HybridWebPage.
            var cookie = Core.Singletone<UserDataManager>.Instance.Cookie;
            var page = new HybridWebPage(Core.Singletone<TaxiClient>.Instance.GetTopupUri(cookie).AbsoluteUri, AppResources.BalanceTitle);
            await PushAsync(page);
        }

        public async Task NavigateToOrdersHistory(string cookie)
        {
            var page = new WebPage(Core.Singletone<TaxiClient>.Instance.GetUserHistory(cookie), AppResources.OrdersHistoryTitle);
            await PushAsync(page);
        }

        public async Task NavigateToServiceFeedback()
        {
            var page = new LeaveFeedbackPage();
            // Shown modally inside its own NavigationPage, unlike ShowFeedbackPageAsync, which
            // pushes onto the current stack and waits for a result.
            await Application.Current.MainPage.Navigation.PushModalAsync(CreateNavigationPage(page), true);
        }

        public async Task NavigateToFamily(string domain, string cookie, string lang)
        {
            var page = new WebPage(TaxiQueryBuilder.GetFamilyUri(domain, cookie, lang), AppResources.FamilyPageTitle);
            await PushAsync(page, true);
        }

        public async Task NavigateToBusiness(string domain)
        {
            var page = new WebPage(TaxiQueryBuilder.GetForBusinessUri(domain), AppResources.ForBusiness);
            await PushAsync(page, true);
        }

        public async Task NavigateToCashback(string domain, string cookie, string lang)
        {
            var page = new WebPage($"https://{domain}/cashback///?lang={lang}&cookie={cookie}", AppResources.Cashback);
            await PushAsync(page, true);
        }

        public async Task NavigateToDelivery(object deeplink = null)
        {
            var page = new DeliveryPage(deeplink);
            await PushAsync(page);
        }

        public async Task<string> DisplayPromptAsync(string title = "", string message = "")
        {
            // While a prompt is open, a second call returns null at once instead of stacking
            // another popup.
            if (_promptPopup != null)
            {
                return null;
            }
            var tcs = new TaskCompletionSource<string>();
            EventHandler<PromptPopupArgs> handler = (sender, args) =>
            {
                // The Closed event completes the awaited task with the entered text, and
                // TrySetResult ignores any later raise.
                tcs.TrySetResult(args.Text);
            };

            _promptPopup = new PromptPopup(title, message);
            _promptPopup.Closed += handler;

            await PopupNavigation.Instance.PushAsync(_promptPopup, true);
            try
            {
                return await tcs.Task;
            }
            finally
            {
                // After the text arrives, the top popup is popped if any popup remains, then the
                // handler is removed and the field is cleared so the next prompt can open.
                if (PopupNavigation.Instance.PopupStack.Any())
                {
                    await PopupNavigation.Instance.PopAsync(true);
                }

                if (_promptPopup != null)
                {
                    _promptPopup.Closed -= handler;
                    _promptPopup = null;
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as DisplayPromptAsync but has no single-instance guard; the
        /// result is the popup's Success flag from its Closed event.
        /// </summary>
        public async Task<bool> DisplayAudioMessageDialogAsync(string orderId)
        {
            var tcs = new TaskCompletionSource<bool>();
            EventHandler<AudioMessagePopupArgs> handler = (sender, args) =>
            {
                tcs.TrySetResult(args.Success);
            };
        
            var audioMessagePopup = new AudioMessagePopup(orderId);
            audioMessagePopup.Closed += handler;

            await PopupNavigation.Instance.PushAsync(audioMessagePopup, true);
            try
            {
                return await tcs.Task;
            }
            finally
            {
                // Detaches the handler before popping, so no later Closed raise reaches the
                // already completed source.
                if (audioMessagePopup != null)
                {
                    audioMessagePopup.Closed -= handler;
                }

                if (PopupNavigation.Instance.PopupStack.Any())
                {
                    await PopupNavigation.Instance.PopAsync(true);
                }
            }
        }

        /// <summary>
        /// Pushes the feedback page onto the normal stack and waits for its close event, which
        /// reports whether feedback was sent; finally pops the top page and detaches the handler.
        /// </summary>
        public async Task<bool> ShowFeedbackPageAsync()
        {
            var tcs = new TaskCompletionSource<bool>();
            EventHandler<FeedbackPageClosedArgs> handler = (sender, args) =>
            {
                tcs.TrySetResult(args.IsFeedbackSent);
            };
            var feedbackPage = new LeaveFeedbackPage(true);
            feedbackPage.LeaveFeedbackPageClosed += handler;
            await PushAsync(feedbackPage, true);
            try
            {
                return await tcs.Task;
            }
            finally
            {
                await PopAsync(true);
                feedbackPage.LeaveFeedbackPageClosed -= handler;
            }
        }

        public async Task ShowPaymentPageAsync(string url)
        {
            var isAndroidCustomTabsSuccessed = false;
            // On Android, with the custom tabs service connected, the URL is first opened there;
            // an exception is logged and counts as failure.
            if (Device.RuntimePlatform == Device.Android && AndroidCustomTabs.IsConnected())
            {
                try
                {
                    isAndroidCustomTabsSuccessed = await AndroidCustomTabs.OpenUrl(url);
                }
                catch (Exception e)
                {
                    Logger.TrackError(e);
                }
            }

            // The modal OrderPaymentPage fallback runs on iOS and wherever custom tabs did not
            // open the page, for example when Android's OpenUrl returns false or the service is
            // not connected.
            if (Device.RuntimePlatform == Device.iOS || !isAndroidCustomTabsSuccessed)
            {
                var tcs = new TaskCompletionSource<object>();
                EventHandler handler = (sender, args) =>
                {
                    tcs.TrySetResult(null);
                };
                var orderPaymentPage = new OrderPaymentPage(url, AppResources.PayByCard);
                orderPaymentPage.BackNavigationSelected += handler;
                await PushModalAsync(orderPaymentPage, true);
                try
                {
                    // Completes only when the user picks back navigation on the payment page,
                    // after which the modal is popped and the handler removed; no payment result
                    // is returned.
                    await tcs.Task;
                }
                finally
                {
                    await PopModalAsync(true);
                    orderPaymentPage.BackNavigationSelected -= handler;
                }
            }
        }
    }
}

/*
 * Manages a back stack of settings submenus shown inside an AbsoluteLayout, pairing a stack of
 * menu types with a stack of the views shown for them. ShowMenu pushes the type and builds its
 * view: a settings view, the price or feedback page, or web content whose URL comes from
 * WebViewUriBuilder. It inserts that view at child index 0, and the old top slides left to x =
 * -_menuWidth to reveal it. ShowPreviousMenu undoes one step: the top view slides out, the one
 * beneath slides back to 0, and the top is removed and disposed. ClearStack disposes all stacked
 * views and empties both stacks, and Init calls it before showing MAIN again.
 */
namespace Taxi.Presentation.Main.SettingsSideMenu
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Core;
    using Taxi.Networking;
    using Taxi.Presentation.Feedback;
    using Taxi.Presentation.Price;
    using Taxi.Presentation.Settings;
    using Taxi.Presentation.WebView;
    using Xamarin.Forms;

    public class MenuNavigator
    {
        /// <summary>
        /// Length of every slide, used for both the slide-out and the slide-back animations.
        /// </summary>
        private const int MenuAnimationDurationMillis = 350;

        private readonly AbsoluteLayout _containerView;
        private readonly WebViewUriBuilder _uriBuilder;
        private readonly TaxiSession _session;
        /// <summary>
        /// The top of this stack is the visible view. ShowMenu pushes onto it right after each type
        /// push, so the two stacks grow in step.
        /// </summary>
        private readonly Stack<View> _viewsBackStack;
        private readonly Stack<MenuItemType> _menuItemsBackStack;
        /// <summary>
        /// The menu width serves as the absolute off-screen x offset; views parked at -_menuWidth
        /// sit just past the left edge.
        /// </summary>
        private readonly double _menuWidth;

        public MenuNavigator(double menuWidth, AbsoluteLayout containerView, WebViewUriBuilder uriBuilder = null, TaxiSession session = null)
        {
            _menuWidth = menuWidth;
            _containerView = containerView;
            _uriBuilder = uriBuilder ?? new WebViewUriBuilder();
            // Without arguments, a new URI builder is created and the shared TaxiSession singleton
            // is used.
            _session = session ?? Singletone<TaxiSession>.Instance;

            _viewsBackStack = new Stack<View>();
            _menuItemsBackStack = new Stack<MenuItemType>();
        }

        /// <summary>
        /// A Stack enumerates from its top, so FirstOrDefault returns the most recent push. On an
        /// empty stack it returns default(MenuItemType), which ShowMenu also refuses to show.
        /// </summary>
        public MenuItemType CurrentMenu => _menuItemsBackStack.FirstOrDefault();

        public void ShowMenu(MenuItemType item, string urlPath = null)
        {
            // Asking for the menu already on top is ignored, so a repeated click does not stack a
            // second copy of the same menu.
            if (CurrentMenu == item || item == default(MenuItemType))
            {
                return;
            }
            // The type is pushed before the switch; REVIEW and unhandled types, which add no view,
            // take it off again so the two stacks stay paired.
            _menuItemsBackStack.Push(item);
            switch (item)
            {
                case MenuItemType.MAIN:
                    ShowMainMenu();
                    break;
                case MenuItemType.PREFERENCES:
                    ShowPreferences();
                    break;
                case MenuItemType.CAR_CLASS:
                    ShowCarClassMenu();
                    break;
                case MenuItemType.RADIO:
                    ShowRadioListMenu();
                    break;
                case MenuItemType.LANGUAGE:
                    ShowLanguageMenu();
                    break;
                case MenuItemType.NOTIFICATIONS:
                    ShowNotificationsMenu();
                    break;
                case MenuItemType.ACCOUNT_AND_CARDS:
                    ShowAccountsAndCards(true);
                    break;
                case MenuItemType.ACCOUNT_AND_CARDS_WITHOUT_ANIMATION:
                    ShowAccountsAndCards(false);
                    break;
                case MenuItemType.HISTORY:
                    ShowHistory();
                    break;
                case MenuItemType.PRICE:
                    ShowPriceCalculation();
                    break;
                case MenuItemType.FEEDBACK:
                    ShowFeedback();
                    break;
                case MenuItemType.FAMILY:
                    ShowFamily();
                    break;
                case MenuItemType.BUSINESS:
                    ShowBusiness();
                    break;
                case MenuItemType.CASHBACK:
                    ShowCashback();
                    break;
                case MenuItemType.BONUS:
                    ShowBonus();
                    break;
                case MenuItemType.TARIFFS:
                    ShowTariffs();
                    break;
                case MenuItemType.WEB_VIEW:
                    ShowWebView(urlPath);
                    break;
                case MenuItemType.REVIEW:
                default:
                    _menuItemsBackStack.Pop();
                    return;
            }
            // Every handled case leaves its new view at child index 0: MAIN clears the children
            // and adds it, and submenus insert it at 0. First() is therefore the view just built.
            _viewsBackStack.Push(_containerView.Children.First());
        }

        public async void ShowPreviousMenu()
        {
            // Both checks keep the bottom entry, so going back from the root alone does nothing.
            // For example, with types [MAIN, LANGUAGE] and two views, LANGUAGE and its view are
            // popped and MAIN stays.
            if (_menuItemsBackStack.Count > 1)
            {
                _menuItemsBackStack.Pop();
            }
            if (_viewsBackStack.Count > 1)
            {
                View removedView = _viewsBackStack.Pop();

                // The view is disposed only after it has slid out and left the container, not
                // while it is still animating.
                await RemoveSubmenuContent(removedView);
                (removedView as System.IDisposable)?.Dispose();
            }
        }

        public void ClearStack()
        {
            // Views are disposed but not taken out of the container. AddMainMenuContent clears the
            // children when MAIN is shown next.
            while (_viewsBackStack.Any())
            {
                (_viewsBackStack.Pop() as System.IDisposable)?.Dispose();
            }
            _menuItemsBackStack.Clear();
        }

        private void ShowMainMenu()
        {
            var content = new MainSettingsView();
            AddMainMenuContent(content);
        }

        private void ShowPreferences()
        {
            var content = new SimpleSettingsView(new PreferencesViewModel());
            AddSubmenuContent(content);
        }

        private void ShowCarClassMenu()
        {
            var content = new SimpleSettingsView(new CarClassSettingsViewModel());
            AddSubmenuContent(content);
        }

        private void ShowRadioListMenu()
        {
            var content = new SimpleSettingsView(new RadioSettingsViewModel());
            AddSubmenuContent(content);
        }

        private void ShowLanguageMenu()
        {
            var content = new SimpleSettingsView(new LanguageSettingsViewModel());
            AddSubmenuContent(content);
        }

        private void ShowNotificationsMenu()
        {
            var content = new SimpleSettingsView(new NotificationSettingsViewModel());
            AddSubmenuContent(content);
        }

        /// <summary>
        /// Both ACCOUNT_AND_CARDS variants come here and differ only in the animated flag. They use
        /// AccountWebContentView rather than the plain WebContentView.
        /// </summary>
        private void ShowAccountsAndCards(bool animated = true)
        {
            string url = _uriBuilder.GetAccountAndCardsUri().AbsoluteUri;
            ShowAccountWebViewContent(url, animated);
        }

        private void ShowHistory()
        {
            string url = _uriBuilder.GetHistoryUri().AbsoluteUri;
            ShowWebViewContent(url, true);
        }

        private void ShowPriceCalculation()
        {
            var content = new CalculateRoutePage();
            AddSubmenuContent(content);
        }

        private void ShowFeedback()
        {
            AddSubmenuContent(new FeedbackView(false));
        }

        private void ShowFamily()
        {
            string url = _uriBuilder.GetFamilyUri().AbsoluteUri;
            ShowWebViewContent(url);
        }

        private void ShowBonus()
        {
            string url = _uriBuilder.GetBounusUri().AbsoluteUri;
            // Reads _session.CurrentCity, so a current city must be set before BONUS is shown.
            var content = new ShareBonusView(url, _session.CurrentCity.BonusText);
            AddSubmenuContent(content);
        }

        private void ShowCashback()
        {
            string url = _uriBuilder.GetCashbackUri().AbsoluteUri;
            ShowWebViewContent(url);
        }

        private void ShowBusiness()
        {
            string url = _uriBuilder.GetBusinessUri().AbsoluteUri;
            ShowWebViewContent(url);
        }

        private void ShowTariffs()
        {
            string url = _uriBuilder.GetTariffsUri().AbsoluteUri;
            ShowWebViewContent(url);
        }

        private void ShowWebView(string urlPath)
        {
            // A null or empty path builds no view.
            if (string.IsNullOrEmpty(urlPath)) return;

            string url = _uriBuilder.GetWebViewMenuUri(urlPath).AbsoluteUri;
            ShowWebViewContent(url);
        }

        private void ShowWebViewContent(string url, bool animated = true)
        {
            var content = new WebContentView(url);
            AddSubmenuContent(content, animated);
        }

        private void ShowAccountWebViewContent(string url, bool animated = true)
        {
            var content = new AccountWebContentView(url);
            AddSubmenuContent(content, animated);
        }

        private void AddMainMenuContent(View view)
        {
            // With size-proportional flags, bounds (0, 0, 1, 1) mean an absolute position of 0,0
            // with width and height equal to the whole container.
            AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.SizeProportional);
            AbsoluteLayout.SetLayoutBounds(view, new Rectangle(0, 0, 1, 1));
            // MAIN replaces every child, so it becomes the root with nothing under it to slide
            // back to.
            _containerView.Children.Clear();
            _containerView.Children.Add(view);
        }

        private async void AddSubmenuContent(View view, bool animated = true)
        {
            AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.SizeProportional);
            AbsoluteLayout.SetLayoutBounds(view, new Rectangle(0, 0, 1, 1));
            // Later children draw on top in a layout, so index 0 puts the new view underneath. It
            // appears once the old top slides away.
            _containerView.Children.Insert(0, view);

            // Index 1 is the view that was on top before the insert, so a view must already be in
            // the container, normally MAIN, before a submenu is added.
            View currentView = _containerView.Children[1];
            // Keeps y and height and moves the frame to x = -_menuWidth. For example, with a width
            // of 300 the view ends at x -300 with width 300, fully off the left edge.
            var slideOutPosition = new Rectangle(-_menuWidth, currentView.Y, _menuWidth, currentView.Height);

            if (animated)
            {
                await currentView.LayoutTo(slideOutPosition, MenuAnimationDurationMillis, Easing.CubicIn);

                // Only size is proportional, so x = -_menuWidth stays an absolute offset. Without
                // this, the next layout pass would put the view back at 0 over the new menu.
                AbsoluteLayout.SetLayoutBounds(currentView, new Rectangle(-_menuWidth, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(currentView, AbsoluteLayoutFlags.SizeProportional);
            }
            else
            {
                // Layout sets the frame once with no animation; the layout bounds are moved too,
                // so a later layout pass keeps the view off-screen.
                currentView.Layout(slideOutPosition);
                AbsoluteLayout.SetLayoutBounds(currentView, new Rectangle(-_menuWidth, 0, 1, 1));
            }
        }

        private async Task RemoveSubmenuContent(View view)
        {
            // The child after the removed view is the menu under it, still parked at -_menuWidth
            // since it slid out; a back still sliding out holds index 0, so the index is looked up.
            View previousMenu = _containerView.Children[_containerView.Children.IndexOf(view) + 1];
            // The menu underneath returns to x = 0 at full menu width, keeping its y and height.
            var slideInPosition = new Rectangle(0, previousMenu.Y, _menuWidth, previousMenu.Height);

            // Both slides run together for the same 350 ms: the top view leaves with CubicIn and
            // the menu beneath enters with CubicOut.
            await Task.WhenAll(view.LayoutTo(new Rectangle(-_menuWidth, view.Y, _menuWidth, view.Height), MenuAnimationDurationMillis, Easing.CubicIn),
                previousMenu.LayoutTo(slideInPosition, MenuAnimationDurationMillis, Easing.CubicOut));

            // Resets the restored menu to fill bounds at 0, so later layout passes keep it in
            // place instead of returning it to its parked offset.
            AbsoluteLayout.SetLayoutBounds(previousMenu, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(previousMenu, AbsoluteLayoutFlags.SizeProportional);
            // The view is removed from the container only after both animations have finished.
            _containerView.Children.Remove(view);
        }
    }
}

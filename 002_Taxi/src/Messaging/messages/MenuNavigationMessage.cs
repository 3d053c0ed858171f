/*
 * Tells which side-menu item to show, or which web page to open.
 */
using Taxi.Presentation.Main.SettingsSideMenu;

namespace Taxi.Messaging.messages
{
    public class MenuNavigationMessage : IMessage
    {
        /// <summary>
        /// With this constructor, Title and UrlPath stay null.
        /// </summary>
        public MenuNavigationMessage(MenuItemType menuItem)
        {
            MenuToShow = menuItem;
        }

        /// <summary>
        /// Always sets the target to WEB_VIEW and adds a title and URL path.
        /// </summary>
        public MenuNavigationMessage(string title, string urlPath)
            : this(MenuItemType.WEB_VIEW)
        {
            Title = title;
            UrlPath = urlPath;
        }

        public MenuItemType MenuToShow { get; }

        public string Title { get; }

        public string UrlPath { get; }
    }
}

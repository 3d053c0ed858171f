/*
 * Maps each settings side-menu item type to its localized display title, read from the app's
 * resource strings through a single switch.
 */
using Taxi.Resx;

namespace Taxi.Presentation.Settings.Menu
{
	public static class MenuItemExtensions
	{
		/// <summary>
		/// Used as an extension method, so callers write menuItem.GetTitle(); each call re-reads
		/// AppResources and therefore reflects the current resource culture.
		/// </summary>
		public static string GetTitle(this Main.SettingsSideMenu.MenuItemType menuItem)
		{
			switch (menuItem)
			{
				case Main.SettingsSideMenu.MenuItemType.MAIN:
					return AppResources.SettingsTitle;
				case Main.SettingsSideMenu.MenuItemType.PREFERENCES:
					return AppResources.SettingsAndPreferences;
				case Main.SettingsSideMenu.MenuItemType.CAR_CLASS:
					return AppResources.CarClass;
				case Main.SettingsSideMenu.MenuItemType.RADIO:
					return AppResources.RadioTitle;
				case Main.SettingsSideMenu.MenuItemType.NOTIFICATIONS:
					return AppResources.NotificationOptionsTitle;
				case Main.SettingsSideMenu.MenuItemType.LANGUAGE:
					return AppResources.SettingsSelectLanguage;
				case Main.SettingsSideMenu.MenuItemType.ACCOUNT_AND_CARDS:
					return AppResources.SettingsAccountsCard;
				// The variant without animation shares the regular account-and-cards title, so
				// both menu entries show the same text.
				case Main.SettingsSideMenu.MenuItemType.ACCOUNT_AND_CARDS_WITHOUT_ANIMATION:
					return AppResources.SettingsAccountsCard;
				case Main.SettingsSideMenu.MenuItemType.FEEDBACK:
					return AppResources.FeedbackTitle;
				case Main.SettingsSideMenu.MenuItemType.HISTORY:
					return AppResources.OrdersHistoryTitle;
				case Main.SettingsSideMenu.MenuItemType.BUSINESS:
					return AppResources.ForBusiness;
				case Main.SettingsSideMenu.MenuItemType.FAMILY:
					return AppResources.FamilyPageTitle;
				case Main.SettingsSideMenu.MenuItemType.CASHBACK:
					return AppResources.Cashback;
				case Main.SettingsSideMenu.MenuItemType.BONUS:
					return AppResources.BonusPageTitle;
                case Main.SettingsSideMenu.MenuItemType.PRICE:
                    return AppResources.CalcPriceTitle;
                case Main.SettingsSideMenu.MenuItemType.TARIFFS:
                    return AppResources.show_tariffs_title;
            }

			// Any item type with no case above, such as a newly added enum value, falls through to
			// default(string), which is null, so callers should be ready for a null title.
			return default(string);
		}
	}
}

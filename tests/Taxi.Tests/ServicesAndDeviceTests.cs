using System;
using System.Linq;
using Taxi.Model;
using Taxi.Networking;
using Xunit;

namespace Taxi.Tests
{
    [Collection("server")]
    public sealed class ServicesAndDeviceTests : IDisposable
    {
        private readonly ServerLog _serverLog = new ServerLog();

        public void Dispose() => _serverLog.Dispose();

        private const string Call = "(Phone opens tel:+380445550101)";

        private static int Count(string text, string part) => text.Split(part).Length - 1;

        [Fact]
        public void CalculatorPricesARouteWithAStopShowsTariffsAlertsWhenThePriceFailsAndOrdersTheRoute()
        {
            var screen = new Device().Run(new[]
                {
                    "wait 5", "tap MenuButton", "wait 2", "tap Trip cost", "wait 1",
                    "tap To", "type InputTextField River", "wait 2", "tap River Road, 12", "wait 2", "tap Fares", "wait 1", "tap BackButton", "wait 1",
                    "tap ic_plus", "tap To", "type InputTextField Station", "wait 2", "network off", "tap Station Square, 1", "wait 2",
                    "answer OK", "network on", "tap ic_plus"
                }
                .Concat(Device.OrderThroughSignIn("+380671110013")).ToArray());

            Assert.Contains("61 ₴", screen);
            Assert.Contains("1.8 km, Standard", screen);
            Assert.Contains("web #ContentWebView: https://city1.taxi.example/calcprice//webview2019/?lang=en", screen);
            Assert.Contains("[Station Square, 1]", screen);
            Assert.Contains("Could not calculate the cost. Please try again.", screen);
            Assert.Contains("== RegisterUserPage ==", screen);
            Assert.Matches(@"Order \d+ for \+380671110013 in Northbridge: Oak Street, 5 -> Station Square, 1,", _serverLog.ToString());
        }

        [Fact]
        public void DeliveryLinkOpensTheShopWhosePageReachesTheAppAndCargoOpensToo()
        {
            var device = Device.SignedIn("<string name=\"deviceToken\">tok-1</string><boolean name=\"needShowWhatsNew\" value=\"true\" />");
            device.Link = "norvodex://delivery?rshow=42";

            var screen = device.Run("wait 5", "js getDeviceTokenCSharp", "js getUserPositionCSharp", "wait 1",
                "js showBackButtonCSharp true", "wait 1", "back", "js openSystemBrowserCSharp https://shop.example/menu", "back", "js showBackButtonCSharp yes", "wait 1",
                "tap CloseButton", "wait 1", "tap Cargo", "wait 2", "js openSystemBrowserCSharp not a url", "tap CloseButton", "wait 1",
                "open https://delivery.example/restaurant/pizza-place", "tap StartAddressLabel", "back", "wait 2");

            Assert.Contains($"web #WebView: https://city1.taxi.example/delivery//webview/?&platform=android&coox=50.4512&cooy=30.520099999999999&ver=11.0.2&lang=en&rshow=42&cookie={Device.Cookie.Value} \"Food delivery\"", screen);
            Assert.Contains(" runs getDeviceTokenCSharpReturn(\"tok-1\"))", screen);
            Assert.Contains(" runs getUserPositionCSharpReturn(50.4513, 30.5199))", screen);
            Assert.Contains("[ic_prev_driver.png] #BackButton", screen);
            Assert.Contains(" runs backbuttonclicked())", screen);
            Assert.True(screen.IndexOf("[Taxi] #CloseButton", screen.IndexOf("> js showBackButtonCSharp yes")) > 0);
            Assert.Contains("(Browser opens https://shop.example/menu)", screen);
            Assert.Contains($"web #LocalWebView: https://city1.taxi.example/cargo//webview/?lang=en&platform=android&ver=11.0.2&cookie={Device.Cookie.Value}", screen);
            Assert.Contains("No Activity found to handle Intent { act=android.intent.action.VIEW dat=not a url }", screen);
            Assert.Contains($"&rurl=pizza-place&cookie={Device.Cookie.Value}", screen);
        }

        [Fact]
        public void WithoutGpsTheShopGetsTheCityCentreAndAZeroPosition()
        {
            var device = Device.SignedIn("<boolean name=\"needShowWhatsNew\" value=\"true\" />");
            device.Settings["TAXI_GPS"] = "off";

            var screen = device.Run("wait 5", "answer OK", "tap Food", "wait 2", "js getUserPositionCSharp", "wait 3");

            Assert.Contains("delivery//webview/?&platform=android&coox=50.450099999999999&cooy=30.523399999999999&", screen);
            Assert.Contains(" runs getUserPositionCSharpReturn(0.0, 0.0))", screen);
        }

        [Fact]
        public void TheServiceIsCalledFromTheHeaderAndFromTheSignInThatCargoNeeds()
        {
            var screen = new Device().Run("wait 5", "tap header_logo", "wait 1", "back", "tap Cargo", "wait 2", "tap +380 44 555 0101");

            Assert.Contains("== RegisterUserPage ==", screen);
            Assert.Equal(2, Count(screen, Call));
        }

        [Fact]
        public void AStartWithoutNetworkCallsTheNumberItShowsNotTheCityChosenBefore()
        {
            var device = new Device();
            device.Settings["TAXI_GPS"] = "off";
            device.Run("wait 5", "answer OK", "wait 1", "tap Northbridge", "wait 2", "tap Westhaven", "wait 3");
            device.Settings["TAXI_NETWORK"] = "off";

            var screen = device.Run("wait 6", "tap +380 44 555 0101", "wait 2");

            Assert.Contains("== MessagePage ==", screen);
            Assert.Contains(Call, screen);
        }

        [Fact]
        public void AnOrderLinkSetsTheRouteAndCarWhileBrokenOrForeignLinksAreLeftAlone()
        {
            var device = new Device { Link = "norvodex://order?start_latitude=50.442&start_longitude=30.54&end_latitude=50.459&end_longitude=30.517&product_id=comfort" };

            var screen = device.Run("wait 6", "open norvodex://order?product_id=minivan", "tap StartAddressLabel", "back", "wait 2",
                "open https://shop.example/restaurant/pizza-place");

            Assert.Contains(" runs movemap(50.442,", screen);
            Assert.Contains("[River Road, 12] #StartAddressLabel", screen);
            Assert.Contains("[Market Street, 7] #FinishAddressContainer", screen);
            Assert.Contains("Comfort to Market Street, 7", screen);
            Assert.Contains("(Browser opens https://shop.example/restaurant/pizza-place)", screen);
            Assert.DoesNotContain("FATAL", screen);
        }

        [Fact]
        public void BackOnTheMapWarnsAndASecondBackWithinFiveSecondsCloses()
        {
            var screen = new Device().Run("wait 5", "back", "wait 6", "back", "wait 1", "back", "wait 9");

            Assert.Contains("toast: Press Back again to exit", screen);
            Assert.Contains("> wait 1", screen);
            Assert.DoesNotContain("> quit", screen);
        }

        [Fact]
        public void RatingWhatsNewAndTheNoConnectionPopupThatABriefDropDoesNotShow()
        {
            var screen = Device.SignedIn("<int name=\"topRatedRidesAmount\" value=\"2\" />").Run("wait 5", "answer OK", "wait 1", "answer Rate now", "back",
                "network off", "wait 1", "network on", "wait 4", "network off", "wait 5", "tap +380 44 555 0101", "wait 1", "back", "network on", "wait 5");

            Assert.Contains("We have updated the app", screen);
            Assert.Contains("If you enjoy the app, please take a moment to rate it.", screen);
            Assert.Contains("(Play Store opens market://details?id=taxidroid)", screen);
            Assert.True(screen.IndexOf("== MessagePage ==") > screen.LastIndexOf("> network off"));
            Assert.Contains("No internet connection", screen);
            Assert.Contains(Call, screen);
            Assert.True(screen.LastIndexOf("== WebStartPage ==") > screen.LastIndexOf("== MessagePage =="));
        }

        [Fact]
        public void NotificationsAreAskedAtEachColdStartUntilGrantedAndAPh1StartsOnTheMap()
        {
            var device = new Device();
            device.Settings["TAXI_DEVICE_MODEL"] = "PH-1";
            device.Settings["TAXI_PERMISSIONS"] = "notifications=denied";
            var denied = device.Run("wait 4");
            device.Settings["TAXI_PERMISSIONS"] = "granted";
            var granted = device.Run("wait 4");
            var held = device.Run("wait 4");

            Assert.Contains("(permission dialog: POST_NOTIFICATIONS denied)", denied);
            Assert.Contains("[Oak Street, 5] #StartAddressLabel", denied);
            Assert.Contains("(permission dialog: POST_NOTIFICATIONS granted)", granted);
            Assert.DoesNotContain("permission dialog", held);
        }

        [Theory]
        [InlineData("norvodex://order?start_latitude=50.45&start_longitude=30.52&product_id=comfort", typeof(OrderDeepLink), true)]
        [InlineData("norvodex://order?product_id=minivan", typeof(OrderDeepLink), false)]
        [InlineData("norvodex://delivery?rshow=42", typeof(DeliveryDeepLink), true)]
        [InlineData("norvodex://delivery", typeof(DeliveryDeepLink), false)]
        [InlineData("https://delivery.example/restaurant/pizza-place", typeof(RestaurantUniversalLink), true)]
        [InlineData("https://delivery.example/restaurants/42", null, false)]
        [InlineData("https://shop.example/restaurant/pizza-place", null, false)]
        [InlineData("norvodex://unknown?x=1", null, false)]
        public void LinksAreReadByKindAndValidity(string link, Type kind, bool valid)
        {
            var session = TaxiSession.Instance;
            session.InvalidateDeepLink();

            if (link.StartsWith("https"))
            {
                session.ProcessUniversalLink(link);
            }
            else
            {
                session.ProcessDeepLink(link);
            }

            Assert.Equal(kind, session.DeepLink?.GetType());
            Assert.Equal(valid, (session.DeepLink as DeepLink)?.IsValid == true);
            session.InvalidateDeepLink();
        }
    }
}

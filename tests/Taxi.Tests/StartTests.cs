using Xunit;

namespace Taxi.Tests
{
    [Collection("server")]
    public class StartTests
    {
        [Fact]
        public void StartsOnTheMapWithTheAddressOfTheGpsPosition()
        {
            var screen = new Device().Run("wait 6");

            Assert.Contains("== LoadingPage ==", screen);
            Assert.Contains("web #LocalWebView: https://city1.taxi.example/root//mainmap/?lang=en&platform=android&coox=50.4513", screen);
            Assert.Contains("[Oak Street, 5] #StartAddressLabel", screen);
        }

        [Fact]
        public void WithoutGpsTheFirstCityIsChosen()
        {
            var device = new Device();
            device.Settings["TAXI_GPS"] = "off";

            var screen = device.Run("wait 5", "answer OK", "wait 3");

            Assert.Contains("Could not determine the address", screen);
            Assert.Contains("[Northbridge]", screen);
            Assert.Contains("web #LocalWebView: https://city1.taxi.example/root//mainmap/?lang=en&platform=android \"Main map\"", screen);
        }

        [Fact]
        public void ADeepLinkReachesTheRunningApp()
        {
            var screen = new Device().Run("wait 6", "open norvodex://promocode?value=WELCOME10", "tap StartAddressLabel", "wait 2", "back", "wait 2");

            Assert.Contains("Promo code WELCOME10: 10% off your next ride", screen);
        }
    }
}

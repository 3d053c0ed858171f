using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Taxi.Tests
{
    [Collection("server")]
    public sealed class OrderAndRideTests : IDisposable
    {
        private readonly ServerLog _serverLog = new ServerLog();

        public void Dispose() => _serverLog.Dispose();

        private string OrderId(string phone) => Regex.Match(_serverLog.ToString(), @"Order (\d+) for \+" + phone.TrimStart('+')).Groups[1].Value;

        private string[] OrderIds(string phone) =>
            Regex.Matches(_serverLog.ToString(), @"Order (\d+) for \+" + phone.TrimStart('+')).Select(m => m.Groups[1].Value).ToArray();

        [Fact]
        public void OptionsPromocodeAndTimeGoWithTheOrderMadeThroughSignIn_ThenBothOrdersAreCancelled()
        {
            var time = DateTime.Now.AddHours(2).ToString("HH:mm");
            var screen = new Device().Run(new[]
                {
                    "wait 6", "tap Comfort", "tap Air conditioning",
                    "tap Promo code", "wait 1", "type TextEntry SPRING99", "tap OK", "wait 2", "answer OK",
                    "tap Promo code", "wait 1", "type TextEntry NORTH20", "tap OK", "wait 2", "answer OK",
                    "tap Promo code", "wait 1", "tap Promo code", "wait 1", "type TextEntry NORTH20", "tap OK", "wait 2", "answer OK",
                    "tap Pickup time", "wait 1", "answer " + time, "wait 1"
                }
                .Concat(Device.OrderThroughSignIn("+380671110001"))
                .Concat(new[]
                {
                    "wait 3", "tap ic_cancel_red", "wait 1", "answer OK", "wait 4",
                    "tap Order a taxi", "wait 5", "tap Cancel order", "wait 1", "answer No", "wait 1",
                    "tap Cancel order", "wait 1", "answer Yes", "wait 4"
                }).ToArray());

            Assert.Contains("Promo code SPRING99 does not exist", screen);
            Assert.Contains("- Promo code · NORTH20", screen);
            var promoTaps = Regex.Matches(screen, "> tap Promo code\n").Select(m => m.Index).ToArray();
            Assert.Contains("- Promo code\n", screen.Substring(promoTaps[2], promoTaps[3] - promoTaps[2]));
            Assert.Contains("- Pickup time: " + time, screen);
            Assert.Contains("== RegisterUserPage", screen);
            Assert.Contains($"Taxi at {time} from Oak Street, 5", screen);
            var log = _serverLog.ToString();
            var ids = OrderIds("380671110001");
            Assert.Equal(2, ids.Length);
            Assert.Matches($@"Order {ids[0]} for \+380671110001 .*Comfort, .* after 20% off, preliminary for \S+ {time}", log);
            Assert.Matches(@"makeorder//done///\?.*cartime=" + time + ".*promocode=NORTH20.*conditioner=1.*carclass=5", log);
            Assert.Contains($"Order {ids[0]} cancelled", log);
            Assert.Contains($"Cancel order {ids[1]}? It is free while a car is being searched for.", screen);
            Assert.Contains($"Order {ids[1]} cancelled", log);
            Assert.Contains($"/taxiorder/{ids[1]}/webview2019searching/", screen);
        }

        [Fact]
        public void TheRideIsFollowedFromSearchToTheDriverWhomTheUserCallsWritesTellsAndSharesWith()
        {
            var screen = new Device().Run(new[] { "wait 6" }
                .Concat(Device.OrderThroughSignIn("+380671110002"))
                .Concat(new[]
                {
                    "wait 4", "tap Call", "wait 1", "back", "tap Write a message", "tap Share trip",
                    "tap Comment for the driver", "wait 1", "type TextEntry Blue gate", "tap OK", "wait 1",
                    "tap Voice message", "wait 3", "tap Send", "tap Stop", "wait 1", "tap Send", "wait 4"
                }).ToArray());

            var id = OrderId("380671110002");
            var log = _serverLog.ToString();
            Assert.Contains($"/taxiorder/{id}/webview2019searching/", screen);
            Assert.Contains($"/taxiorder/{id}/webview2019driver/", screen);
            var driver = Regex.Match(log, $@"Order {id}: DriverFound, driver (\w+), .* (\w+)\n").Groups;
            Assert.Contains("  " + driver[1].Value + "\n", screen);
            Assert.Contains("  " + driver[2].Value + "\n", screen);
            Assert.Matches(@"\(Phone opens tel:\+38050555000\d\)", screen);
            Assert.Contains(" runs showchat2())", screen);
            Assert.Contains($"[share] My trip: Follow my taxi trip: https://city1.taxi.example/taxiorder/{id}/share/", screen);
            Assert.Contains($"Order {id}: comment from +380671110002 for the driver: Blue gate", log);
            Assert.Contains("\"Send\" is disabled", screen);
            Assert.Matches($@"Order {id}: voice message 1 from \+380671110002 for driver \w+, [1-9]\d+ bytes audio/vnd.wave", log);
            Assert.Contains("Voice message sent", screen);
        }

        [Fact]
        public void ASecondCarIsOrderedFromThePopupAndCancelledOnTheCardOnlyWithTheTypedYes()
        {
            var screen = new Device().Run(new[] { "wait 6" }
                .Concat(Device.OrderThroughSignIn("+380671110003"))
                .Concat(new[]
                {
                    "js showTopNativeButtons true", "wait 1", "tap AddAnotherRideButton", "wait 3",
                    "js invokeAction 50.442;30.54", "wait 3", "tap Order another taxi", "wait 5",
                    "tap >", "wait 1", "tap Cancel order", "wait 1", "type TextEntry no", "tap OK", "wait 1",
                    "tap Cancel order", "wait 1", "type TextEntry yes", "tap OK", "wait 5"
                }).ToArray());

            var ids = OrderIds("380671110003");
            var log = _serverLog.ToString();
            Assert.Equal(2, ids.Length);
            Assert.Contains("== AddCarPopup ==", screen);
            Assert.Contains("[River Road, 12] #StartAddressLabel", screen);
            Assert.Contains($"Order {ids[1]} for +380671110003 in Northbridge: River Road, 12", log);
            Assert.Contains("  [<]\n  [>]", screen);
            Assert.Contains($" runs setActiveOrder(\"{ids[1]}\"", screen);
            Assert.Equal(2, Regex.Matches(log, $@"taxiorder/{ids[1]}/cancelapi/\S*action=ask").Count);
            Assert.Single(Regex.Matches(log, $@"taxiorder/{ids[1]}/cancelapi/\S*action=cancel"));
            Assert.Contains($"Order {ids[1]} cancelled", log);
            Assert.DoesNotContain($"Order {ids[0]} cancelled", log);
        }

        [Fact]
        public void ASecondCarStartsAtTheSavedPlaceChosenOnTheMapAndStaysActiveWhileTheFirstIsReviewed()
        {
            var screen = new Device().Run(new[] { "wait 6" }
                .Concat(Device.SignInByCall("+380503330003"))
                .Concat(new[]
                {
                    "wait 2", "tap StartAddressLabel", "wait 2", "tap Work", "wait 3", "tap Order a taxi", "wait 5", "js showTopNativeButtons true", "wait 1",
                    "tap AddAnotherRideButton", "wait 14", "tap Order another taxi", "wait 17", "tap >", "wait 2"
                }).ToArray());

            var popup = screen.Substring(screen.IndexOf("== AddCarPopup ==", StringComparison.Ordinal));
            Assert.StartsWith("== AddCarPopup ==\n  web #LocalWebView: https://city1.taxi.example/root//mainmap/?lang=en&cookie=", popup);
            Assert.DoesNotContain("[Oak Street, 5] #StartAddressLabel", popup.Substring(0, popup.IndexOf("> tap Order another taxi", StringComparison.Ordinal)));
            Assert.Equal(2, Regex.Matches(_serverLog.ToString(), @"Order \d+ for \+380503330003 in Northbridge: Work ->").Count);
            Assert.Contains("Rate this trip", screen.Substring(0, screen.LastIndexOf("> tap >", StringComparison.Ordinal)));
            var second = screen.Substring(screen.LastIndexOf("> tap >", StringComparison.Ordinal));
            Assert.Contains("[Call]", second);
            Assert.DoesNotContain("Rate this trip", second);
        }

        [Theory]
        [InlineData("off")]
        [InlineData("48.0,28.0")]
        public void WithoutAnAddressNoTaxiCanBeOrdered(string gps)
        {
            var device = new Device();
            device.Settings["TAXI_GPS"] = gps;

            var screen = device.Run("wait 7", "answer OK", "tap Order a taxi", "wait 1");

            Assert.Contains("\"Order a taxi\" is disabled", screen);
        }
    }
}

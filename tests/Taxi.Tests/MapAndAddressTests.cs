using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Taxi.DeviceFeature;
using Taxi.Extension;
using Taxi.Model;
using Taxi.Model.ServerModel;
using Taxi.Navigation;
using Xunit;

namespace Taxi.Tests
{
    [Collection("server")]
    public class MapAndAddressTests
    {
        private static string LastMap(string screen) => screen.Substring(screen.LastIndexOf("== WebStartPage ==", StringComparison.Ordinal));

        [Fact]
        public void TheMapShowsTheSignedInUsersPinnedPickupBalanceAndBanner()
        {
            var screen = Device.SignedIn().Run("wait 6", "answer OK", "wait 4");

            Assert.Matches("web #LocalWebView: https://city1.taxi.example/root//mainmap/\\?lang=en&platform=android&cookie=[0-9a-f]+&coox=50.4513", screen);
            Assert.Contains("[Balance · 150 ₴]", screen);
            Assert.Contains("[Home] #StartAddressLabel", screen);
            Assert.Contains("3 free cars nearby", screen);
        }

        [Fact]
        public void DraggingTheMapMovesThePickupAndFindMyLocationBringsItBack()
        {
            var screen = new Device().Run("wait 6", "js invokeAction 50.441;30.489", "wait 3", "tap GoToImage", "wait 3");

            var moved = screen.IndexOf("[Station Square, 1] #StartAddressLabel", StringComparison.Ordinal);
            Assert.True(moved > 0);
            Assert.Contains("[Oak Street, 5] #StartAddressLabel", screen.Substring(moved));
        }

        [Fact]
        public void APickupComesFromTheSavedPlacesOrTheSearchAndANearbyMoveKeepsTheSavedName()
        {
            var screen = Device.SignedIn().Run("wait 6", "answer OK", "wait 2", "tap StartAddressLabel", "wait 2", "tap Work", "wait 2",
                "js invokeAction 50.4592;30.5172", "wait 2", "tap StartAddressLabel", "wait 2", "type InputTextField", "done InputTextField",
                "wait 1", "type InputTextField River", "wait 2", "tap River Road, 12", "wait 3");

            Assert.Contains("  - Home\n  [ic_edit]\n  - Work", screen);
            Assert.Contains("[Work] #StartAddressLabel", screen);
            Assert.Contains("entry #InputTextField: \"Work\"", screen);
            Assert.Contains("entry #InputTextField: (Enter an address)", screen);
            Assert.Contains("  - River Road\n  - River Road, 12", screen);
            Assert.Contains("[River Road, 12] #StartAddressLabel", LastMap(screen));
        }

        [Fact]
        public void ASavedPlaceIsRenamedAndACancelledPromptChangesNothing()
        {
            var screen = Device.SignedIn().Run("wait 6", "answer OK", "wait 2", "tap StartAddressLabel", "wait 2", "tap ic_edit", "wait 1", "tap Cancel", "wait 1",
                "tap ic_edit", "type TextEntry Home sweet home", "tap OK", "wait 2", "tap ic_edit", "type TextEntry Home", "tap OK", "wait 2");

            Assert.Contains("== PromptPopup ==\n  Address name\n  entry #TextEntry: \"Home\"", screen);
            var renamed = screen.IndexOf("  - Home sweet home\n  [ic_edit]\n  - Work", StringComparison.Ordinal);
            Assert.True(renamed > 0);
            Assert.Contains("  - Home\n  [ic_edit]\n  - Work", screen.Substring(renamed));
        }

        [Fact]
        public void TheDestinationFromTheWhereToPageShowsTheRouteAndHoldsThePickup()
        {
            var screen = new Device().Run("wait 6", "tap FinishAddressContainer", "wait 2", "tap BackButton", "wait 1", "tap FinishAddressContainer", "wait 2",
                "js onFinishAddressSelectedCSharp 50.459;30.517;Market Street, 7", "wait 4", "js invokeAction 50.441;30.489", "wait 2");

            Assert.Contains("web #LocalWebView: https://city1.taxi.example/root//enterfinish/?lang=en&platform=android&ver=11.0.2&addr=Oak Street%2C 5&", screen);
            Assert.Contains("&finx=50.459000000000003&finy=30.516999999999999 \"Main map\"", screen);
            Assert.Contains("[Market Street, 7] #FinishAddressContainer", screen);
            Assert.Contains("Standard to Market Street, 7: about 60, 0.9 km", screen);
            Assert.DoesNotContain("Station Square", screen);
        }

        [Fact]
        public void WithoutGpsTheCityIsChosenByHandAndFindMyLocationSaysThereIsNoPosition()
        {
            var device = new Device();
            device.Settings["TAXI_GPS"] = "off";

            var screen = device.Run("wait 5", "answer OK", "wait 1", "tap GoToImage", "wait 1", "answer OK", "tap Northbridge", "wait 2",
                "tap BackButton", "wait 1", "tap Northbridge", "wait 2", "tap Westhaven", "wait 3");

            Assert.Equal(2, Regex.Matches(screen, "Could not determine the address").Count);
            Assert.Contains("== SelectCityPage ==\n  [ic_settings_back] #BackButton\n  Select city\n  - Northbridge\n  - Westhaven", screen);
            var chosen = LastMap(screen);
            Assert.Contains("[Westhaven]", chosen);
            Assert.Contains("[Where should we pick you up?] #StartAddressLabel", chosen);
            Assert.DoesNotContain("[Food]", chosen);
        }

        [Fact]
        public void TheCityFollowsThePositionOnTheMap()
        {
            var screen = new Device().Run("wait 6", "js invokeAction 49.8419;24.0315", "wait 4", "js invokeAction 49.833;24.012", "wait 3");

            var last = LastMap(screen);
            Assert.Contains("[Lake Avenue, 9] #StartAddressLabel", last);
            Assert.Contains("1 free car nearby", last);
            Assert.DoesNotContain("[Food]", last);
        }

        [Theory]
        [InlineData(50.45, 30.52, 1)]
        [InlineData(49.84, 24.03, 2)]
        [InlineData(48.0, 37.0, 1)]
        public void TheCityIsTheOneWhoseBoxHoldsThePositionElseTheFirst(double lat, double lng, int city)
        {
            var cities = new List<City>
            {
                new City { Id = 1, Top = 50.55, Bottom = 50.35, Left = 30.35, Right = 30.75 },
                new City { Id = 2, Top = 49.9, Bottom = 49.77, Left = 23.9, Right = 24.15 }
            };

            Assert.Equal(city, LocationHelper.AutoDetectCity(cities, lat, lng).Id);
            Assert.Null(LocationHelper.AutoDetectCity(null, lat, lng));
        }

        [Fact]
        public void APinnedAddressCarriesItsOwnPosition()
        {
            var pinned = new AddressWithPositionModel("50.4512,30.5201\r\nHome");

            Assert.Equal("Home", pinned.Address);
            Assert.Equal(50.4512, pinned.Position.Latitude);
            Assert.Equal(30.5201, pinned.Position.Longitude);
            Assert.False(new AddressWithPositionModel().ContainsAddress);
            Assert.Null(new AddressWithPositionModel().Position);
        }

        [Fact]
        public void OnlyAZeroCoordinateMakesAPositionInvalid()
        {
            Assert.True(new Position(0.5, 30.52).IsValid());
            Assert.False(new Position(0, 30.52).IsValid());
        }

        [Fact]
        public void UpdatesStopForACallbackOnceItIsUnsubscribedEvenWhenANewOneSubscribes()
        {
            Environment.SetEnvironmentVariable("TAXI_GPS", "50.4513,30.5199");
            var client = new LocationApiClient(CrossGeolocator.Current);
            var first = 0;
            client.SubscribeForUpdates(1, position => Interlocked.Increment(ref first));
            Thread.Sleep(500);
            client.UnsubscribeFromUpdates();
            client.SubscribeForUpdates(1, position => { });
            var delivered = first;
            Thread.Sleep(2500);
            client.UnsubscribeFromUpdates();

            Assert.Equal(delivered, first);
        }
    }
}

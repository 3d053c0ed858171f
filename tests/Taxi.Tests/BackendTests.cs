using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Taxi.Exceptions;
using Taxi.Model;
using Taxi.Networking;
using Xunit;

namespace Taxi.Tests
{
    /// <summary>
    /// The app started in this process (MainActivity on the device stand-in), so that its own
    /// client can be called against the server stand-in.
    /// </summary>
    public sealed class RunningApp : IDisposable
    {
        private readonly Phone.Launcher _launcher;

        public RunningApp()
        {
            Environment.SetEnvironmentVariable("TAXI_DEVICE_DIR", Directory.CreateTempSubdirectory("taxi-device").FullName);
            Environment.SetEnvironmentVariable("TAXI_GPS", "50.4513,30.5199");
            _launcher = Phone.Launcher.Start(typeof(Droid.MainActivity).Assembly, TextWriter.Null);
            Assert.True(_launcher.Screen.WaitFor("== WebStartPage ==", TimeSpan.FromSeconds(30)));
        }

        public void Dispose() => _launcher.Stop();
    }

    [Collection("server")]
    public class BackendTests : IClassFixture<RunningApp>
    {
        [Fact]
        public async Task ConfigAddressAndPriceComeBackParsed()
        {
            var config = await TaxiClient.Instance.GetConfigAsync();
            Assert.Equal(new[] { "Northbridge", "Westhaven" }, config.Cities.Select(city => city.Name));

            Assert.Equal("River Road, 12", await TaxiSession.Instance.GetAddressFromCoordinatesAsync("50.442", "30.54", "25"));

            var price = await TaxiClient.Instance.CalculatePriceNew(new IPointOfInterest[]
            {
                new SearchPoint { Name = "Oak Street, 5", Latitude = "50.4512", Longitude = "30.5201" },
                new SearchPoint { Name = "River Road, 12", Latitude = "50.442", Longitude = "30.54" }
            });
            Assert.True(int.Parse(price.Price) > 0);
        }

        [Fact]
        public async Task AWrongCodeAndAnUnknownSessionAreRefused()
        {
            Assert.Equal("Wrong", await TaxiClient.Instance.RegisterWithVerificationCode("380671112233", "0000"));

            await Assert.ThrowsAsync<UserNotFoundException>(() =>
                ApiClient.Instance.GetUserStatusJson3("city1.taxi.example", "bad", "&platform=android", "en"));
        }
    }
}

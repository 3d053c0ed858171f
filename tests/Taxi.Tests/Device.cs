using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Taxi.Tests
{
    /// <summary>
    /// The server stand-in, started once for the tests that run the app against it.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly Microsoft.AspNetCore.Builder.WebApplication _server;

        public ServerFixture()
        {
            _server = TaxiServer.Program.Create();
            _server.StartAsync().GetAwaiter().GetResult();
        }

        public void Dispose() => _server.StopAsync().GetAwaiter().GetResult();
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// What the server stand-in in this process prints while a test runs (the codes it sends among it).
    /// </summary>
    public sealed class ServerLog : IDisposable
    {
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _log = new StringWriter();
        private readonly TextWriter _synchronized;

        public ServerLog()
        {
            _synchronized = TextWriter.Synchronized(_log);
            Console.SetOut(_synchronized);
        }

        // The synchronized writer locks itself while the server writes.
        public override string ToString()
        {
            lock (_synchronized)
            {
                return _log.ToString();
            }
        }

        public void Dispose() => Console.SetOut(_console);
    }

    /// <summary>
    /// A phone on the device stand-in: each Run is a cold start of the app (TaxiDroid) in its own
    /// process, with the device settings given, the screen's commands typed, and what it printed.
    /// </summary>
    public sealed class Device
    {
        public string Folder { get; } = Directory.CreateTempSubdirectory("taxi-device").FullName;

        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string> { ["TAXI_GPS"] = "50.4513,30.5199" };

        // A session of the seeded user +380501234567 (saved places Home and Work) on the server stand-in, signed in by its phone-call check.
        public static readonly Lazy<string> Cookie = new Lazy<string>(() =>
        {
            using var http = new HttpClient();
            const string url = "https://taxi-service.example/newclient//";
            http.GetStringAsync(url + "sendcall/?phone=380501234567").Wait();
            string cookie;
            while ((cookie = http.GetStringAsync(url + "checkcall/?phone=380501234567").Result) == "Wrong")
            {
                Thread.Sleep(500);
            }

            return cookie;
        });

        // The link the app is started by, or null for the launcher icon.
        public string Link { get; set; }

        // A command given as a Func<string> is typed once it returns (e.g. the code the server sent).
        public string Run(params object[] commands)
        {
            var start = new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "TaxiDroid.dll"), Link }.OfType<string>())
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = AppContext.BaseDirectory
            };
            start.Environment["TAXI_DEVICE_DIR"] = Folder;
            foreach (var setting in Settings)
            {
                start.Environment[setting.Key] = setting.Value;
            }

            using var app = Process.Start(start);
            var error = app.StandardError.ReadToEndAsync();
            var output = app.StandardOutput.ReadToEndAsync();
            foreach (var command in commands)
            {
                app.StandardInput.WriteLine(command is Func<string> later ? later() : command);
            }

            app.StandardInput.WriteLine("quit");
            Assert.True(app.WaitForExit(120000), "the app did not quit");
            return output.Result + error.Result;
        }

        // A phone on which that user is signed in, with more of the app's stored data.
        public static Device SignedIn(string data = "")
        {
            var device = new Device();
            Directory.CreateDirectory(Path.Combine(device.Folder, "shared_prefs"));
            File.WriteAllText(Path.Combine(device.Folder, "shared_prefs", "UserData.xml"),
                $"<map><string name=\"appCookie\">{Cookie.Value}</string>{data}</map>");
            return device;
        }

        // With the map shown: the side menu's sign-in, confirmed by the server's call, and the alert that follows.
        public static string[] SignInByCall(string phone) => new[]
        {
            "tap MenuButton", "wait 2", "tap Enter phone number", "wait 2", "type PhoneNumberEntry " + phone, "done PhoneNumberEntry",
            "tap Call", "wait 14", "answer OK"
        };

        // "Order a taxi" without a session: the registration page, confirmed by the server's call.
        public static string[] OrderThroughSignIn(string phone) => new[]
        {
            "tap Order a taxi", "wait 2", "type Phone number " + phone, "tap →", "wait 1", "tap Call", "wait 12", "answer OK", "wait 2"
        };
    }
}

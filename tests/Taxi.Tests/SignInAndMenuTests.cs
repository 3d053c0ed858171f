using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Taxi.Tests
{
    [Collection("server")]
    public class SignInAndMenuTests : IDisposable
    {
        private const string Phone = "49151234567";
        private readonly ServerLog _serverLog = new ServerLog();

        // What the server stand-in in this process printed, the codes it sent among it.
        private string Log => _serverLog.ToString();

        public void Dispose() => _serverLog.Dispose();

        [Fact]
        public void SignInBySmsTakesTheRightCodeAfterAWrongOne()
        {
            var screen = new Device().Run("wait 7", "tap MenuButton", "wait 2", "tap Enter phone number", "wait 2",
                $"type PhoneNumberEntry +{Phone}", "done PhoneNumberEntry", "tap SMS", "wait 1", TypeCode(Phone, wrong: true), "wait 2",
                TypeCode(Phone), "wait 3", "answer OK", "tap MenuButton", "wait 2");

            Assert.Contains("We have sent you an SMS with a code", screen);
            Assert.Contains("Wrong code", screen);
            Assert.Matches($@"-- menu MainSideMenu --[^=]*\n  {Phone}\n  \[Delete profile\]", screen);
            Assert.Contains($"+{Phone} signed in", Log);
        }

        [Fact]
        public void SignInByPhoneCallThenDeleteProfileSignsOutAfterTheConfirmation()
        {
            var device = new Device();
            var screen = device.Run(Steps("wait 7", Device.SignInByCall("+380671112233"),
                "tap MenuButton", "wait 2", "tap Delete profile", "wait 1", "answer No", "wait 1",
                "tap Delete profile", "wait 1", "answer Yes", "wait 2", "tap MenuButton", "wait 2"));

            Assert.Contains("We will call you now to confirm the number", screen);
            Assert.Contains("+380671112233 signed in", Log);
            var afterNo = After(screen, "answer No");
            Assert.DoesNotContain("[Enter phone number]", afterNo.Substring(0, afterNo.IndexOf("> answer Yes", StringComparison.Ordinal)));
            Assert.Contains("[Enter phone number]", After(screen, "answer Yes"));
            Assert.DoesNotContain("appCookie", File.ReadAllText(Path.Combine(device.Folder, "shared_prefs", "UserData.xml")));
        }

        [Fact]
        public void TheNumberDecidesTheChannelsAndTheServersAnswersAreShown()
        {
            var screen = new Device().Run("wait 7", "tap MenuButton", "wait 2", "tap Enter phone number", "wait 2",
                "tap terms of use", "wait 1", "back",
                "type PhoneNumberEntry +38050123", "done PhoneNumberEntry", "wait 1",
                "type PhoneNumberEntry +380671112233", "done PhoneNumberEntry", "wait 1",
                "type PhoneNumberEntry +12345", "done PhoneNumberEntry", "wait 1", "tap Telegram", "wait 2", "answer OK",
                $"type PhoneNumberEntry +{Phone}", "done PhoneNumberEntry", "tap Telegram", "wait 2", "answer Cancel",
                "type PhoneNumberEntry +380501234567", "done PhoneNumberEntry", "tap Telegram", "wait 2", "answer Cancel",
                "tap AgreementCheckbox", TypeCode("380501234567", channel: "Telegram message"), "wait 2", "answer OK",
                "tap AgreementCheckbox", "wait 3", "answer OK", "tap MenuButton", "wait 2", "tap Preferences", "wait 2");

            Assert.Contains("(Browser opens https://taxi-service.example/oferta/)", screen);
            Assert.DoesNotMatch(@"""\+38050123""\n.*\n  Choose how", screen);
            Assert.Matches(@"""\+380671112233""\n.*\n  Choose how to confirm your number\n  \[Call\]\n  \[Telegram\]", screen);
            Assert.Matches(@"""\+12345""\n.*\n  Choose how to confirm your number\n  \[SMS\]\n  \[Telegram\]", screen);
            Assert.Contains("Incorrect phone number", After(screen, "type PhoneNumberEntry +12345"));
            Assert.Contains("start our bot", After(screen, $"type PhoneNumberEntry +{Phone}"));
            Assert.Contains("Please accept the terms of use to continue", screen);
            Assert.Contains("+380501234567 signed in", Log);
            Assert.Contains("- Notifications · Telegram", screen);
        }

        [Fact]
        public void TheMenuOpensTheServersItemsAndItsWebPagesWithABackStack()
        {
            var screen = new Device().Run(Steps("wait 7", "tap MenuButton", "wait 2", "tap News", "wait 1", "tap Preferences", "wait 1",
                SignIn(), "tap MenuButton", "wait 2", "tap News", "wait 3", "tap BackButton", "wait 2",
                "tap Cashback", "wait 3", "tap BackButton", "wait 2", "tap Bonuses", "wait 3", "tap BackButton", "wait 2",
                "tap Trip history", "wait 3", "tap BackButton", "wait 2", "tap Family", "wait 3", "tap BackButton", "wait 2",
                "tap For business", "wait 3"));

            var unregistered = screen.Substring(0, screen.IndexOf("> tap Enter phone number", StringComparison.Ordinal));
            Assert.Contains("  - News", unregistered);
            Assert.DoesNotContain("web #ContentWebView", unregistered);
            var cookie = $"cookie={Regex.Match(Log, $@"\+{Phone} signed in, session cookie (\w+)").Groups[1].Value}";
            Assert.Contains($"web #ContentWebView: https://city1.taxi.example/pages//news/?lang=en&platform=android&{cookie} \"News\"", screen);
            Assert.Matches(@"> tap BackButton\n> wait 2\n[^>]*\n  Settings\n  \[×\]\n  - Preferences", screen);
            Assert.Contains($"https://city1.taxi.example/cashback//ios2019/?lang=en&{cookie} \"Cashback\"", screen);
            Assert.Contains($"https://city1.taxi.example/sharebonus//ios2019/?{cookie}&lang=en \"Share bonus\"", screen);
            Assert.Contains($"https://city1.taxi.example/ordershistory//ios2019/?{cookie}&platform=android&lang=en \"Order history\"", screen);
            Assert.Contains($"https://city1.taxi.example/family//ios2019/?{cookie}&lang=en \"Family account\"", screen);
            Assert.Contains("https://city1.taxi.example/forbusiness//ios2019/ \"For business\"", screen);
        }

        [Fact]
        public void TheAccountPageSendsTheCardPaymentToACustomTab()
        {
            var screen = new Device().Run(SignedIn("tap MenuButton", "wait 2", "tap Accounts and cards", "wait 3",
                "tap Top up by card", "wait 2", "back", "wait 3"));

            Assert.Contains($"terminals//webview2024/?phone={Phone}&lang=en&platform=android&cookie=", screen);
            Assert.Contains($"(Custom tab opens https://pay.mbnk.example/topup/?phone={Phone})", screen);
            Assert.Equal(2, Regex.Matches(Log, @"GET https://city1\.taxi\.example/terminals//webview2024/").Count);
            Assert.DoesNotContain("web #ContentWebView: https://pay.mbnk", screen);
        }

        [Fact]
        public void PreferencesRadioAndNotificationChannelAreKeptAndSentWithTheOrder()
        {
            var screen = new Device().Run(SignedIn("tap MenuButton", "wait 2", "tap Preferences", "wait 2",
                "tap Don't call me", "tap Quiet ride", "tap Working seat belts", "tap Radio", "wait 3", "tap City Rock", "wait 1",
                "tap BackButton", "wait 2", "tap Notifications", "wait 2", "tap SMS", "tap None", "tap Push notification", "tap Telegram", "wait 2",
                "answer Open Telegram", "wait 1", "back", "wait 3", "answer OK", "tap BackButton", "wait 2", "tap ×", "wait 1",
                "tap FinishAddressContainer", "wait 3"));

            Assert.Contains($"+{Phone} saved the profile: radio station 12", Log);
            Assert.Contains("- Radio · City Rock\n  - Notifications · Push notification", screen);
            Assert.Contains("(Browser opens https://t.me/example_ride_bot/)", screen);
            Assert.Contains("Telegram notifications are not confirmed", screen);
            Assert.Matches(@"web #LocalWebView: https://city1\.taxi\.example/root//enterfinish/\?.*&dontcall=1&dontspeak=1&.*&english=0&deaf=0&.*&nosms=0&seatbelt=1&.*&radio=12&smstype=1 ", screen);
        }

        [Fact]
        public void AnotherLanguageChangesTheTextsAndTheRequestsAndStaysAtTheNextStart()
        {
            var device = new Device();
            var screen = device.Run(SignedIn("tap MenuButton", "wait 2", "tap Preferences", "wait 2", "tap Language", "wait 2",
                "tap Українська", "wait 6", "tap MenuButton", "wait 2"));
            var next = device.Run("wait 7", "tap FinishAddressContainer", "wait 2", "js onFinishAddressSelectedCSharp 50.459;30.517;Market Street, 7", "wait 4",
                "tap FinishAddressContainer", "wait 3");

            Assert.Contains("[Куди їдемо?] #FinishAddressContainer", After(screen, "tap Українська"));
            Assert.Contains("  Налаштування\n  [×]\n  - Побажання", screen);
            Assert.Matches(@"GET https://taxi-service\.example/root//cities/\?lang=uk", Log);
            Assert.Contains("web #LocalWebView: https://city1.taxi.example/root//mainmap/?lang=uk", next);
            Assert.Contains("[Куди їдемо?] #FinishAddressContainer", next);
            Assert.Contains("&finx=50.459000000000003&finy=30.516999999999999&", next);
        }

        private static string After(string screen, string command) =>
            screen.Substring(screen.IndexOf("> " + command + "\n", StringComparison.Ordinal));

        private static object[] Steps(params object[] steps) => steps.SelectMany(s => s as object[] ?? new[] { s }).ToArray();

        private object[] SignedIn(params object[] then) => Steps("wait 7", "tap MenuButton", "wait 2", SignIn(), then);

        // With the side menu open: signs in as +Phone by SMS and answers the alert that follows.
        private object[] SignIn() => new object[]
        {
            "tap Enter phone number", "wait 2", $"type PhoneNumberEntry +{Phone}", "done PhoneNumberEntry", "tap SMS",
            "wait 1", TypeCode(Phone), "wait 3", "answer OK"
        };

        // Types the code the server sent to the phone once it is in the server's log (or a wrong one).
        private Func<string> TypeCode(string phone, bool wrong = false, string channel = "SMS") => () =>
        {
            var pattern = $@"{channel} to \+{phone}: ""(\d{{4}})";
            for (var i = 0; i < 300 && !Regex.IsMatch(Log, pattern); i++)
            {
                Thread.Sleep(200);
            }

            var code = int.Parse(Regex.Match(Log, pattern, RegexOptions.RightToLeft).Groups[1].Value);
            return $"type VerificationCodeEntry {(wrong ? code + 1 : code) % 10000:D4}";
        };
    }
}

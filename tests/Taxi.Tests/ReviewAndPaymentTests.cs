using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Taxi.Model;
using Taxi.Model.ServerModel;
using Xunit;

namespace Taxi.Tests
{
    [Collection("server")]
    public class ReviewAndPaymentTests
    {
        // Sign in by a phone call from the order button, order from the GPS address and wait until the server asks for feedback.
        private static string[] RideToReview(string phone, params string[] then) => new[]
        {
            "wait 8", "tap Order a taxi", "wait 2", "type PhoneNumberEntry " + phone, "tap →", "wait 2", "tap Call", "wait 14", "answer OK", "wait 38"
        }.Concat(then).ToArray();

        // What the screen printed after the command (up to the next command given), or only the last screen of it.
        private static string After(string screen, string command, string until = null, bool last = false)
        {
            var rest = screen.Substring(screen.IndexOf("> " + command + "\n", StringComparison.Ordinal) + command.Length + 3);
            rest = until == null ? rest : rest.Substring(0, rest.IndexOf("> " + until + "\n", StringComparison.Ordinal));
            return last ? rest.Substring(Math.Max(0, rest.LastIndexOf("--- ", StringComparison.Ordinal))) : rest;
        }

        [Fact]
        public void TheTripIsReviewedWithATipPaidByCardAndTwoTopRatedRidesBringTheRatingPrompt()
        {
            var device = new Device();
            var screen = device.Run(RideToReview("+380670000901",
                "tap 21", "tap Pay by card", "wait 3", "back", "wait 3",
                "tap 1", "wait 1", "tap Dirty car", "tap 3", "wait 1", "tap Send", "wait 6"));

            Assert.Contains("Rate this trip\n  [1]\n  [2]\n  [3]\n  [Pay by card]\n  Tip\n  [4]\n  [9]\n  [21]", screen);
            Assert.Contains("  Start\n  Oak Street, 5\n", screen);
            Assert.Contains("  Price\n  60\n", screen);
            Assert.Contains("/payios/?lang=en&addtipsuah=21)\n", screen);
            Assert.Contains("== Custom tab ==", screen);
            Assert.Contains("?lang=en&addtipsuah=21 \"Card payment\"", screen);
            Assert.DoesNotContain("[Pay by card]", After(screen, "back", "tap 1", true));
            Assert.Contains("What went wrong?\n  - The driver was late\n  - Dirty car", After(screen, "tap 1", "tap 3"));
            Assert.DoesNotContain("What went wrong?", After(screen, "tap 3", "tap Send", true));
            var afterSend = After(screen, "tap Send", last: true);
            Assert.Contains("[Order a taxi]", afterSend);
            Assert.DoesNotContain("Rate this trip", afterSend);

            Assert.DoesNotContain("== Rate the app ==", screen = device.Run("wait 8", "tap Order a taxi", "wait 42", "tap 3", "wait 1", "tap Send", "wait 4"));
            Assert.Contains("[Order a taxi]", After(screen, "tap Send", last: true));
            Assert.Contains("== Rate the app ==", device.Run("wait 8"));
        }

        [Fact]
        public void OtherOpensTheFeedbackForTheOrderAndWithoutCustomTabsTheCardIsPaidInTheApp()
        {
            var device = new Device();
            device.Settings["TAXI_CUSTOM_TABS"] = "off";
            var screen = device.Run(RideToReview("+380670000902",
                "tap Pay by card", "wait 3", "tap ×", "wait 3",
                "tap 2", "wait 1", "tap Other", "wait 2", "tap CloseButton", "wait 2",
                "tap Rude driver", "tap Other", "wait 2", "tap Send", "wait 1", "type FeedbackEditor The driver took a longer way.", "tap Send", "wait 6"));

            Assert.Contains("== OrderPaymentPage ==", screen);
            Assert.Contains("/payios/?lang=en \"Card payment\"", screen);
            Assert.DoesNotContain("[Pay by card]", After(screen, "tap ×", "tap 2", true));
            Assert.Contains("== LeaveFeedbackPage ==", After(screen, "tap 2", "tap CloseButton"));
            Assert.Contains("- Other\n", After(screen, "tap CloseButton", "tap Rude driver"));
            Assert.DoesNotContain("WebStartPage", After(screen, "tap Send", "type FeedbackEditor The driver took a longer way."));
            var afterSend = After(screen, "type FeedbackEditor The driver took a longer way.", last: true);
            Assert.Contains("[Order a taxi]", afterSend);
            Assert.DoesNotContain("Rate this trip", afterSend);
        }

        [Fact]
        public void APaymentWindowAskedByThePageOpensAndThePageIsToldWhenItCloses()
        {
            var screen = new Device().Run("wait 8", "js openPayWndCSharpAction https://city1.taxi.example/terminals//webview2024/?lang=en", "wait 3", "back", "wait 3");

            Assert.Contains("== Custom tab ==\n  https://city1.taxi.example/terminals//webview2024/?lang=en \"Account and cards\"", screen);
            Assert.Contains("(web view \"Main map\" runs payWndClosed())", After(screen, "back"));
        }

        [Fact]
        public void ServiceFeedbackIsSentWithPhotosFromTheGallery()
        {
            var gallery = Directory.CreateTempSubdirectory("taxi-gallery").FullName;
            File.WriteAllBytes(Path.Combine(gallery, "receipt.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47, 1 });
            File.WriteAllBytes(Path.Combine(gallery, "car_seat.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47, 2 });
            var device = new Device();
            device.Settings["TAXI_GALLERY"] = gallery;
            using var log = new ServerLog();
            var screen = device.Run("wait 8", "tap ic_menu", "wait 2", "tap Feedback", "wait 2", "tap Add photo", "wait 1", "tap Add photo", "wait 1",
                "tap Send", "wait 1", "type FeedbackEditor Please add a child seat & a booster.", "tap Send", "wait 4");

            Assert.Contains("- receipt.png", screen);
            Assert.Contains("- car_seat.png", screen);
            Assert.DoesNotContain("Thank you for your feedback!", After(screen, "tap Send", "type FeedbackEditor Please add a child seat & a booster."));
            Assert.Contains("[Thank you for your feedback!]", After(screen, "type FeedbackEditor Please add a child seat & a booster."));
            Assert.Contains(": \"Please add a child seat & a booster.\"; photos: ", log.ToString());

            device = new Device();
            device.Settings["TAXI_GALLERY"] = gallery;
            device.Settings["TAXI_PERMISSIONS"] = "photos=denied";
            Assert.Contains("No permission to access your photos", device.Run("wait 8", "tap ic_menu", "wait 2", "tap Feedback", "wait 2", "tap Add photo", "wait 2"));
        }

        [Fact]
        public void TheReceiptGivesTipsRatingsAndThePaidFlag()
        {
            var receipt = new ReceiptInfo("4\r\n3.5\r\n250\r\n0\r\nOak Street, 5\r\nRiver Road, 12");
            Assert.True(receipt.IsNotPaid);
            Assert.Equal(new[] { 18, 38, 88 }, receipt.Tips);
            Assert.Equal("River Road, 12", receipt.EndAddress);
            receipt.SelectTip(2);
            Assert.Equal(88, receipt.SelectedTip);
            receipt.SelectTip(-1);
            Assert.Equal(0, receipt.SelectedTip);
            Assert.Equal(new[] { 1, 4, 5, -1 }, new[] { 1, 2, 3, 0 }.Select(stars =>
            {
                receipt.SelectRating(stars);
                return receipt.SelectedRating;
            }));

            Assert.False(new ReceiptInfo("4\r\n3.5\r\n250\r\n1\r\nOak Street, 5\r\n").IsNotPaid);
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("uk-UA");
            try
            {
                Assert.Equal(new[] { 4, 9, 21 }, new ReceiptInfo("4\r\n3.5\r\n60.5\r\n0\r\nOak Street, 5\r\n").Tips);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Null(new ReceiptInfo("4\r\n3.5\r\n-\r\n0\r\nOak Street, 5\r\n").Tips);
            Assert.Throws<IndexOutOfRangeException>(() => new ReceiptInfo("4\r\n3.5\r\n250\r\n0"));
        }

        [Fact]
        public void AUserWhoseStatusChangedIsNotTheSameUser()
        {
            var reviewed = new UserModel { Status = UserStatus.OrderRequiresFeedback, Orders = new List<OrderInfo>() };

            Assert.NotEqual(reviewed, new UserModel { Status = UserStatus.NoOrder, Orders = new List<OrderInfo>() });
            Assert.Equal(reviewed, new UserModel(reviewed));
        }
    }
}

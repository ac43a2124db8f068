using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Jalvarex.Tests
{
    // The helmet, its firmware, notifications, logs and web pages, as a person uses them on the Android host.
    public class HelmetJobTests
    {
        /// <summary>
        /// The address that the device information and the API's log lines show for the nearby
        /// helmet.
        /// </summary>
        private const string Helmet = "C0:FF:EE:15:50:01";

        // Signs a new account in through the e-mail screens.
        private static HostedApp SignedIn(HelmetApiServer api, string email)
        {
            api.CreateAccount(email);
            var app = new HostedApp(api.BaseUrl);
            app.SignIn(email);
            return app;
        }

        // Signs in and answers the question of the nearby helmet with the button given.
        private static HostedApp SignedInApp(HelmetApiServer api, string email, string helmetAnswer)
        {
            var app = SignedIn(api, email);
            app.AnswerHelmet(helmetAnswer);
            return app;
        }

        // Signs in, connects to the nearby helmet and declines the firmware update: Home shows the helmet's battery.
        private static HostedApp ConnectedApp(HelmetApiServer api, string email)
        {
            var app = SignedIn(api, email);
            app.ConnectHelmet();
            // 87% is the battery the helmet reports unless a test sets another value.
            app.WaitFor("home_battery TextView \"87%\"");
            return app;
        }

        // J26: the helmets screen renames (11 characters shown, 11 UTF-8 bytes written), shows the device infos, forgets and connects again;
        // left at once, it leaves no scan behind.
        [Fact]
        public void ManageHelmetsRenamesShowsInfosForgetsAndConnects()
        {
            using var api = new HelmetApiServer();
            using var app = ConnectedApp(api, "rider@example.com");
            app.Do("tap home_menu");
            Assert.Contains("bleDevice_style TextView \"Connected\"", app.Do("tap menu_devices"));

            app.Do("tap bleDevice_name");
            app.Do("choose Rename");
            app.Do("input  Casque éléphant ");
            // The surrounding spaces are dropped, and the screen keeps 11 characters. The helmet
            // gets at most 11 UTF-8 bytes, so "Casque él" is 10 bytes: the next "é" would need 2
            // more.
            Assert.Contains("bleDevice_name TextView \"Casque élép\"", app.Do("choose Rename"));
            Assert.Contains("helmet \"Casque él\"", app.Do("helmet show"));

            app.Do("tap bleDevice_name");
            var infos = app.Do("choose Device information");
            Assert.Contains("Firmware Rev: 1.0.0", infos);
            Assert.Contains($"Mac Address:  {Helmet}", infos);
            app.Do("choose OK");

            app.Do("tap bleDevice_name");
            Assert.Contains("bleDevice_style TextView \"VisibleConnectable\"", app.Do("choose Forget this helmet"));
            // Waits up to 10 seconds (50 × 200 ms) for the scan's "Please wait" to go; the loop's
            // condition does the waiting.
            for (var i = 0; i < 50 && app.Do("wait 200").Contains("\"Please wait\""); i++)
            {
            }
            app.Do("tap bleDevice_name");
            app.Do("choose Connect");
            app.WaitFor("bleDevice_style TextView \"Connected\"");

            // Left within the first second of its scan, the screen leaves no scan running: only the reconnection's scan reports the helmet.
            for (var i = 0; i < 50 && app.Do("wait 200").Contains("\"Please wait\""); i++)
            {
            }
            app.Do("back");
            app.Do("tap home_menu");
            app.Do("tap menu_devices");
            app.Do("back");
            app.Do("helmet disconnect");
            app.WaitFor("No helmet");
            app.WaitFor("home_battery TextView \"87%\"");
            // Besides the reconnection's scan, no other scan may report the helmet; if one did,
            // this line would appear in the app's output.
            Assert.DoesNotContain("notifying 0 subscriber(s)", app.Output);
        }

        // J28: the firmware the API offers reaches the helmet by Secure DFU as the zip's init packet and firmware; the helmet boots
        // it and the app sends the new revision to the API.
        [Fact]
        public void FirmwareUpdateSendsTheZipToTheHelmetAndTheNewRevisionToTheApi()
        {
            using var api = new HelmetApiServer();
            using var app = SignedInApp(api, "rider@example.com", "Connect");
            app.WaitFor("Install it now?");
            app.Do("choose OK");
            // 40 seconds instead of the usual 20, for the transfer to the helmet and its reboot.
            app.WaitFor("Your helmet's firmware is up to date.", 40);
            app.Do("choose OK");
            // The API's line shows the revision that the app sent after the update.
            api.WaitFor($"Helmet {Helmet} of rider@example.com: JALVAREX, firmware 1.1.0");

            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "Jalvarex.sln")))
                root = root.Parent;
            using var zip = ZipFile.OpenRead(Path.Combine(root.FullName, "stubs", "HelmetApi", "firmware", "1.1.0.zip"));
            // Reads the one entry ending in the extension (Single throws otherwise), up to 1 MiB,
            // as uppercase hex to match the helmet's report.
            string Hex(string extension) => Convert.ToHexString(new BinaryReader(zip.Entries.Single(e => e.Name.EndsWith(extension)).Open()).ReadBytes(1 << 20));
            var helmet = app.Do("helmet show");
            Assert.Contains("helmet \"JALVAREX\" firmware 1.1.0 ", helmet);
            Assert.Contains($"updated with init packet {Hex(".dat")} and firmware {Hex(".bin")}", helmet);
        }

        // J32: after the helmets screen, a trip that the helmet's disconnection stops raises a notification with the default sound.
        [Fact]
        public void HelmetLostDuringATripNotifiesWithASound()
        {
            using var api = new HelmetApiServer();
            using var app = ConnectedApp(api, "rider@example.com");
            app.Do("tap home_menu");
            app.Do("tap menu_devices");
            app.Do("back");
            app.Do("tap home_start");

            app.Do("helmet off");
            var screen = app.WaitFor("notification");

            Assert.Contains("\"Helmet disconnected\" \"Your helmet is disconnected: your trip has stopped.\"", screen);
            // The system's default notification sound.
            Assert.Contains("sound: content://settings/system/notification_sound", screen);
        }

        // J33: a "testcosmo" user's log lines reach the API's logs operation through the upload queue; another user's do not.
        [Fact]
        public void OnlyTestcosmoUsersLogRemotely()
        {
            using var api = new HelmetApiServer();
            using var rider = SignedInApp(api, "rider@example.com", "Don't connect");
            using var tester = SignedInApp(api, "testcosmo.rider@example.com", "Don't connect");

            // The tester's version line ends in "logging"; the rider's has only a blank in its
            // place.
            Assert.Contains("menu_version TextView \"1.0.0 #10000  logging\"", tester.Do("tap home_menu"));
            Assert.Contains("menu_version TextView \"1.0.0 #10000 \"", rider.Do("tap home_menu"));
            Assert.Contains("mvx:Info:Presenter show viewmodel HomeViewModel", tester.Output);
            // The same line the tester's app logged locally reaches the API; the rider's lines
            // never do.
            api.WaitFor("Log of testcosmo.rider@example.com: Presenter show viewmodel HomeViewModel");
            Assert.DoesNotContain("Log of rider@example.com", api.Output);
        }

        // J11: a legal page of the About screen opens in the internal web view on the API's page; back, forward and "open in
        // the browser" follow the pages visited.
        [Fact]
        public void LegalPagesOpenInTheWebViewWithBackAndForward()
        {
            using var api = new HelmetApiServer();
            using var app = SignedInApp(api, "rider@example.com", "Don't connect");
            app.Do("tap home_menu");
            app.Do("tap menu_settings2");

            Assert.Contains($"web WebView {api.BaseUrl}pages/UsageTerms", app.Do("tap Terms of use"));
            // Back is disabled on the first page.
            Assert.Contains("btnBack SvgImageView \"Back\" disabled", app.Screen);
            // The newline right after "Back" shows the button no longer carries "disabled".
            Assert.Contains("btnBack SvgImageView \"Back\"\n", app.Do($"link {api.BaseUrl}pages/Confidentiality"));
            Assert.Contains($"web WebView {api.BaseUrl}pages/UsageTerms", app.Do("tap btnBack"));
            Assert.Contains($"web WebView {api.BaseUrl}pages/Confidentiality", app.Do("tap btnForward"));
            app.Do("tap btnEndSession");
            // OK hands the page shown at that moment to the system's browser, not the first one
            // opened.
            Assert.Contains($"outside the app: android.intent.action.VIEW {api.BaseUrl}pages/Confidentiality", app.Do("choose OK"));
        }
    }
}

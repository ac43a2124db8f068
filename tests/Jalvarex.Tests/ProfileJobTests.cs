using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Jalvarex.Tests
{
    // Jobs of the side menu and the screens it opens (J16 to J25), driven on the Android host against the replacement API.
    public class ProfileJobTests
    {
        private const string Email = "rider@example.com";

        // Signs the account in through the e-mail screens and answers Home's question about the nearby helmet.
        private static HostedApp Home(HelmetApiServer api, string helmet = "Don't connect", string dataFolder = null, string locale = null)
        {
            // A data folder from an earlier run still holds the session, so only a new folder goes
            // through sign-in.
            var app = new HostedApp(api.BaseUrl, dataFolder, locale);
            if (dataFolder == null)
                app.SignIn(Email);
            // The question comes on the first Home of every run, on reused data too.
            app.AnswerHelmet(helmet);
            return app;
        }

        private static string Open(HostedApp app, string menuItem)
        {
            app.Do("tap home_menu");
            return app.Do("tap " + menuItem);
        }

        // J16: the menu shows the version and the photo picked in My info, and shuts the connected helmet down (logout: SignInJobTests J02).
        [Fact]
        public void SideMenuShowsTheVersionAndThePhotoAndShutsTheHelmetDown()
        {
            using var api = new HelmetApiServer();
            api.CreateAccount(Email);
            using var app = Home(api, "Connect");
            var photo = Path.Combine(app.DataFolder, "me.png");
            // The file goes in the app's data folder, where the host's picker can hand it to the
            // app.
            File.WriteAllBytes(photo, new byte[] { 0x89, 0x50, 0x4E, 0x47 });
            // Home only answers the helmet question; its firmware offer comes next and must be
            // closed before the menu.
            app.WaitFor("A new firmware is available");
            app.Do("choose Cancel");
            app.WaitFor("home_jalvarexName TextView \"JALVAREX\"");

            var menu = app.Do("tap home_menu");
            Assert.Contains("menu_version TextView \"1.0.0 #10000", menu);
            // The line ends right after MvxPhotoView: no image yet.
            Assert.Contains("menu_photo MvxPhotoView\n", menu);
            app.Do("tap menu_myInfo");
            app.Do("tap myInfo_addPicture");
            app.Do("choose Choose a photo");
            Assert.Contains("myInfo_photo MvxPhotoView image", app.Do("pick " + photo));
            app.Do("back");
            Assert.Contains("menu_photo MvxPhotoView image", app.Do("tap home_menu"));

            // The host prints the command the helmet received.
            Assert.Contains("helmet: Sleep", app.Do("tap menu_shutdownDevice"));
            // With the helmet off, Home shows no helmet and the menu has no shutdown item.
            Assert.DoesNotContain("menu_shutdownDevice Button", app.WaitFor("home_noDevice TextView \"No helmet\""));
        }

        // J17: My info takes a photo with the camera, rejects a bad plate until fixed, keeps the birth date in the range offered, saves
        // the E.164 phone and the names to the API, and shows after a restart what the API holds then.
        [Fact]
        public void MyInfoRejectsABadPlateKeepsTheBirthDateInRangeAndSavesThePhoneAndTheNames()
        {
            using var api = new HelmetApiServer();
            var token = api.CreateAccount(Email);
            string data;
            using (var app = Home(api))
            {
                Open(app, "menu_myInfo");
                // Waits until My info has filled its fields, so typing is not overwritten by the
                // load.
                app.WaitFor("myInfo_inputPhoneRegion TextInputEditText \"+33\"");
                var photo = Path.Combine(app.DataFolder, "me.png");
                File.WriteAllBytes(photo, new byte[] { 0x89, 0x50, 0x4E, 0x47 });
                app.Do("tap myInfo_addPicture");
                app.Do("choose Take a photo");
                Assert.Contains("myInfo_photo MvxPhotoView image", app.Do("pick " + photo));
                app.Do("type myInfo_firstName Ana");
                // Typed in national form; the API must receive +33612345678.
                app.Do("type myInfo_phone 06 12 34 56 78");
                // The space and the "!" are refused.
                Assert.Contains("myInfo_vehiculePlate EditText \"AB 12!\" hint \"Number plate\" error \"Letters, digits and dashes only\"",
                    app.Do("type myInfo_vehiculePlate AB 12!"));
                // Leaving with an error asks first; Fix stays on the form.
                Assert.Contains("Some fields have errors", app.Do("back"));
                app.Do("choose Fix");
                app.Do("type myInfo_vehiculePlate AB-123");
                app.Do("tap myInfo_inputBirthDate");
                // A date later than the range offered: the picker keeps today minus 10 years, e.g.
                // on 2025-06-01 it shows "06/01/2015" in the invariant short format.
                app.Do("type datePicker_date 2020-01-01");
                var youngest = DateTime.Today.AddYears(-10).ToString("d", CultureInfo.InvariantCulture);
                Assert.Contains($"myInfo_inputBirthDate TextInputEditText \"{youngest}\"", app.Do("tap datePicker_done"));
                // Leaving My info saves it to the API.
                Assert.DoesNotContain("MyInfoFragment", app.Do("back"));
                data = app.DataFolder;
            }
            // Read after the app has stopped, so it holds what was saved.
            var user = api.Post("user/get", null, token)["User"];
            Assert.Equal(("Ana", "+33612345678", "AB-123"), ((string)user["FirstName"], (string)user["Phone"], (string)user["VehiculeInfo"]["Plate"]));

            // The new names and the dropped plate come only from the API, so the second run must
            // show the API's values rather than what the app kept.
            api.Post("user/set", new { User = new { Email, FirstName = "Anabel", Phone = "+33612345678" } }, token);
            using var again = Home(api, dataFolder: data);
            Open(again, "menu_myInfo");
            again.WaitFor("myInfo_firstName EditText \"Anabel\"");
            Assert.Contains("myInfo_vehiculePlate EditText \"\"", again.Screen);
        }

        // J18: a subscriber with an unconfirmed phone confirms it with the SMS code: a wrong code and an expired one show their
        // errors (the expired one sends a new code), the right one confirms the phone on the API.
        [Fact]
        public void ThePhoneIsConfirmedByTheSmsCodeAfterAWrongAndAnExpiredOne()
        {
            // Codes last 4 seconds, so "wait 4500" lets the first one expire.
            using var api = new HelmetApiServer("--SmsCodeLifetimeSeconds", "4");
            var token = api.CreateAccount(Email);
            api.Post("user/set", new { User = new { Email, Phone = "+33612345678" } }, token);
            // Without dates, this makes the account a subscriber, which is needed for the phone
            // confirmation item on Home.
            api.Post("cms/set-subscription", new { Email });
            using var app = Home(api);
            app.WaitFor("home_cto Button \"Confirm your phone number");

            app.Do("tap home_cto");
            var code = Code(api, 1);
            // The wrong code must differ from the one sent.
            Assert.Contains("error \"This code is not valid.\"", app.Do("type confirmSmsCode_code " + (code == "123456" ? "654321" : "123456")));
            app.Do("wait 4500");
            // The expired code also makes the API send a second one, read next.
            Assert.Contains("This code has expired. Ask for a new one.\"", app.Do("type confirmSmsCode_code " + code));
            Assert.DoesNotContain("ConfirmSmsCodeFragment", app.Do("type confirmSmsCode_code " + Code(api, 2)));

            Assert.DoesNotContain("Confirm your phone number", app.Screen);
            Assert.True((bool)api.Post("user/get", null, token)["User"]["IsPhoneConfirmed"]);
        }

        // The n-th SMS code the API sent.
        private static string Code(HelmetApiServer api, int n)
        {
            // Polls for up to 50 × 100 ms = 5 seconds; if the n-th code never comes, the index
            // below throws.
            for (var i = 0; i < 50 && Regex.Matches(api.Output, "Jalvarex code is").Count < n; i++)
                Thread.Sleep(100);
            return Regex.Matches(api.Output, @"your Jalvarex code is (\d{6})")[n - 1].Groups[1].Value;
        }

        // J19: a contact added from the phone book, with its switches and relationship, is saved with the required display name;
        // the list shows it again from the API, and deleting it empties the API's list.
        [Fact]
        public void AnEmergencyContactFromThePhoneBookIsSavedShownAndDeleted()
        {
            using var api = new HelmetApiServer();
            var token = api.CreateAccount(Email);
            using var app = Home(api);
            Open(app, "menu_contacts");
            app.WaitFor("No emergency contact yet");
            app.Do("menu Add");
            app.WaitFor("Pasteur Louis");

            // The account has no display name yet, so adding a contact shows it as required.
            var added = app.Do("tap +33 6 98 76 54 32");
            Assert.Contains("contact_line1 TextView \"Louis Pasteur\"", added);
            Assert.Contains("contactList_displayName EditText \"\" hint \"Your name as your contacts know it\" error \"Required\"", added);
            app.Do("tap contact_shareLocation");
            app.Do("tap contact_relationship");
            app.Do("choose Brother");
            Assert.Contains("Some fields have errors", app.Do("back"));
            app.Do("choose Fix");
            app.Do("type contactList_displayName Ana");
            app.Do("back");
            var contact = api.Post("user/contacts/get", null, token)["Contacts"].Single();
            // Crash alerts are on without a tap, location sharing was switched on, and Brother is
            // held as 4.
            Assert.Equal(("Louis", "+33 6 98 76 54 32", true, true, 4), ((string)contact["FirstName"], (string)contact["Phone"],
                (bool)contact["IsCrashNotificationEnabled"], (bool)contact["IsLocationShared"], (int)contact["Relationship"]));
            Assert.Equal("Ana", (string)api.Post("user/get", null, token)["User"]["DisplayName"]);

            Open(app, "menu_contacts");
            app.WaitFor("contact_line1 TextView \"Louis Pasteur\"");
            app.Do("tap Louis Pasteur");
            app.Do("tap contact_delete");
            Assert.Contains("No emergency contact yet", app.Do("choose Delete this contact"));
            app.Do("back");
            Assert.Empty(api.Post("user/contacts/get", null, token)["Contacts"]);
        }

        // J20: the contact picker filters by name, refuses a 4th e-mail contact and an invalid number, and adds a valid phone.
        [Fact]
        public void TheContactPickerFiltersRefusesBadContactsAndAddsAValidPhone()
        {
            using var api = new HelmetApiServer();
            var token = api.CreateAccount(Email);
            // Three e-mail contacts already, so a fourth is refused.
            api.Post("user/contacts/set", new { Contacts = Enumerable.Range(1, 3).Select(i => new { Order = i, FirstName = "C" + i, Email = $"c{i}@example.com" }) }, token);
            using var app = Home(api);
            Open(app, "menu_contacts");
            // Waits for the list to hold the third.
            app.WaitFor("contact_line2 TextView \"c3@example.com\"");

            app.Do("menu Add");
            app.WaitFor("Lovelace Ada");
            Assert.Contains("contactPicker_search EditText \"zz\" hint \"Search\" error \"No result\"", app.Do("type contactPicker_search zz"));
            var found = app.Do("type contactPicker_search cur");
            Assert.Contains("Curie Marie", found);
            Assert.DoesNotContain("Pasteur", found);
            Assert.Contains("at most 3 contacts with an e-mail", app.Do("tap marie.curie@example.com"));
            app.Do("choose OK");

            app.Do("menu Add");
            app.WaitFor("Lovelace Ada");
            // This number is refused, so no contact is added.
            Assert.DoesNotContain("Ada Lovelace", app.Do("tap +44 7700 900123"));
            app.Do("menu Add");
            app.WaitFor("Lovelace Ada");
            var added = app.Do("tap +33 6 12 34 56 78");
            // It is placed after the three existing ones.
            Assert.Contains("contact_order TextView \"4\"\n    contact_line1 TextView \"Marie Curie\"\n    contact_line2 TextView \"+33 6 12 34 56 78\"", added);
            // New contacts have the crash alert on.
            Assert.Contains("contact_notifyAccident Switch \"Alert after a crash\" [x]", added);
        }

        // J21: eCall settings turn eCall on (kept by the app across a restart) and send the chosen language to the API; a swipe up
        // over the wheel's items turns it by the items swiped over.
        [Fact]
        public void EcallSettingsTurnEcallOnAndSendTheLanguage()
        {
            using var api = new HelmetApiServer();
            var token = api.CreateAccount(Email);
            string data;
            using (var app = Home(api))
            {
                Open(app, "menu_settings");
                app.Do("tap eCall language");
                app.Do("check ecallInfo_enableEcall");
                app.Do("tap tvLanguage");
                // The swipe only turns the wheel; English stays checked until an item is tapped.
                Assert.Contains("CheckedTextView \"English\" [x]", app.Do("swipe 120 Deutsch"));
                app.Do("tap Español");
                Assert.Contains("tvLanguage TextInputEditText \"Español\"", app.Do("tap wheelPicker_done"));
                app.Do("back");
                data = app.DataFolder;
            }
            // The language goes to the API as its code.
            Assert.Equal("es", (string)api.Post("user/get", null, token)["User"]["EcallLanguage"]);

            using var again = Home(api, dataFolder: data);
            Open(again, "menu_settings");
            // This switch is kept by the app, not read from the API.
            Assert.Contains("ecallInfo_enableEcall Switch \"eCall on\" [x]", again.Do("tap eCall language"));
        }

        // J22: a wrong current password shows its error; the right one changes the password used by the next sign-in.
        [Fact]
        public void AWrongCurrentPasswordIsRefusedAndTheRightOneChangesIt()
        {
            using var api = new HelmetApiServer();
            api.CreateAccount(Email);
            using var app = Home(api);
            Open(app, "menu_settings");
            app.Do("tap Change password");
            app.Do("type changePassword_current wrongpass1");
            app.Do("type changePassword_new newsecret1");
            app.Do("type changePassword_new2 newsecret1");
            // The API's wrong-password text shows on the current password field.
            Assert.Contains("changePassword_current EditText \"wrongpass1\" hint \"Current password\" error \"Wrong e-mail or password.\"", app.Do("menu Save"));
            app.Do("type changePassword_current secret123");
            Assert.Contains("Your password has been changed.", app.Do("menu Save"));
            app.Do("choose OK");

            // Logging out shows the session-expired alert, which must be closed before signing in
            // with the new password.
            Open(app, "menu_logout");
            app.WaitFor("Session expired");
            app.Do("choose OK");
            app.SignIn(Email, "newsecret1");
        }

        // J23: Settings has no password item for a Google account and opens the eCall settings; About shares the app (its legal pages:
        // HelmetJobTests J11).
        [Fact]
        public void SettingsListTheirItemsAndAboutSharesTheApp()
        {
            using var api = new HelmetApiServer();
            // No account is made first: the Google sign-in creates it, and the OK accepts the
            // terms of use.
            using var app = new HostedApp(api.BaseUrl);
            app.WaitFor("--- screen: SignInActivity");
            app.Do("tap signIn_signIn");
            app.Do("tap Google");
            app.Do("signin " + Email + " Ana Silva");
            app.Do("choose OK");
            app.AnswerHelmet("Don't connect");

            var settings = Open(app, "menu_settings");
            Assert.Contains("setting_title TextView \"eCall language\"", settings);
            Assert.DoesNotContain("Change password", settings);
            Assert.Contains("EcallInfoFragment", app.Do("tap eCall language"));
            app.Do("back");
            // Back from eCall settings, then from Settings.
            app.Do("back");

            Open(app, "menu_settings2");
            Assert.Contains("outside the app: android.intent.action.CHOOSER", app.Do("tap Share the app"));
        }

        // J24: My subscription reads unpaid, then after the back office sets a subscription shows its dates and opens the shop page.
        [Fact]
        public void MySubscriptionReadsUnpaidThenShowsTheDatesAndTheShop()
        {
            using var api = new HelmetApiServer();
            api.CreateAccount(Email);
            using var app = Home(api);
            Assert.Contains("You have no subscription.", Open(app, "menu_subscription"));
            app.Do("back");

            // The dates carry noon UTC.
            api.Post("cms/set-subscription", new { Email, DateBegin = "2025-01-15T12:00:00Z", DateEnd = "2027-03-20T12:00:00Z" });
            Open(app, "menu_subscription");
            // The app writes the day and month names in lower case.
            app.WaitFor("Your subscription runs from wednesday, 15 january 2025 to saturday, 20 march 2027.");
            // The shop page is the API's own "subscriptions" page.
            Assert.Contains("web WebView " + api.BaseUrl + "subscriptions", app.Do("tap manageSubscription_openWebsite"));
        }

        // J25: in France a non-subscriber gets the ad on Home, at the next start when the app was left before it showed; its link
        // opens the vendor's page.
        [Fact]
        public void ANonSubscriberInFranceGetsTheAdAndItsLinkOpensTheVendor()
        {
            using var api = new HelmetApiServer();
            api.CreateAccount(Email);
            string data;
            using (var left = Home(api, locale: "fr_FR.UTF-8"))
            {
                // Back on Home leaves the app before the ad shows, so it is due at the next start.
                Assert.Contains("--- screen: (none)", left.Do("back"));
                data = left.DataFolder;
            }
            // Same locale, so the app is still in France.
            using var app = Home(api, dataFolder: data, locale: "fr_FR.UTF-8");
            app.WaitFor("[fContentHomeFull] AdFragment");
            Assert.Contains("web WebView https://www.vendor.example/fr/lalerte-secours-assistance", app.Do("tap ad_open"));
        }
    }
}

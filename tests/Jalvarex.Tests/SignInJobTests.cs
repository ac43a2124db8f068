using System;
using System.Text;
using System.Text.RegularExpressions;
using Jalvarex.Lib.Resources;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Jalvarex.Tests
{
    // The sign-in screens (J02 to J10) as a person uses them on the Android host, against the replacement API.
    // J01 and the restore of J02 are StartTests; J07 (sign-up by e-mail) is StartTests' README script.
    public class SignInJobTests
    {
        private const string Welcome = "--- screen: SignInActivity";
        /// <summary>
        /// Built from the resources, so it follows their wording.
        /// </summary>
        private static readonly string Expired = $"dialog \"{Texts.SignIn_SessionExpired_Title}\" \"{Texts.SignIn_SessionExpired_Body}\"";

        // J02: signing out, and a token the API no longer accepts, both end on the welcome screen with the session-expired alert;
        // an expired token is renewed once on 401; an API that finds the app too old has the welcome screen ask for its update.
        [Fact]
        public void SignOutAndALostSessionEndOnTheWelcomeScreenWithItsAlert()
        {
            // Tokens last 3 seconds, so "wait 3500" below leaves an expired one.
            using (var api = new HelmetApiServer("--TokenLifetimeSeconds", "3"))
            {
                api.CreateAccount("ana@example.com");
                using var app = new HostedApp(api.BaseUrl);
                app.SignIn("ana@example.com");
                OpenMenu(app);
                Assert.Contains(Welcome, app.Do("tap menu_logout"));
                app.WaitFor(Expired);
                app.Do("choose OK");

                app.SignIn("ana@example.com");
                // The next API call gets a 401 and the app renews the token once.
                app.Do("wait 3500");
                app.Do("tap home_menu");
                app.Do("tap menu_myInfo");
                // The second lets the renewal and My info's load finish.
                Assert.Contains("[content_frame] MyInfoFragment", app.Do("wait 1000"));
                Assert.Contains("triggering TryRefreshAccessToken", app.Output);
                Assert.DoesNotContain(Welcome, app.Do("back"));

                // With the user gone, renewing fails and the session is lost.
                api.Post("cms/delete-test-user", new { Email = "ana@example.com" });
                app.Do("tap home_menu");
                app.Do("tap menu_myInfo");
                Assert.Contains(Welcome, app.WaitFor(Expired));
            }

            // The app's version is below 6.0, so this API finds it too old.
            using var tooNew = new HelmetApiServer("--MinimumClientVersion", "6.0");
            using var old = new HostedApp(tooNew.BaseUrl);
            old.WaitFor(Welcome);
            // The update is asked for at the first API call, from the e-mail step.
            foreach (var command in new[] { "tap signIn_signIn", "tap E-mail", "type signInWithEmail_email ana@example.com", "tap signInWithEmail_next" })
                old.Do(command);
            old.WaitFor($"dialog \"{Texts.App_UpdateRequired_Title}\"");
            // OK opens the store page outside the app.
            Assert.Contains("outside the app: android.intent.action.VIEW market://details?id=", old.Do("choose OK"));
        }

        // J03: the welcome screen shows its three sub-headlines; Sign in opens the choice of method.
        [Fact]
        public void WelcomeShowsItsTextsAndSignInOpensTheChoiceOfMethod()
        {
            using var api = new HelmetApiServer();
            using var app = new HostedApp(api.BaseUrl);
            var screen = app.WaitFor(Welcome);
            Assert.Contains($"signIn_subheadline TextView \"{Texts.SignIn_Subheadline}\"", screen);
            Assert.Contains($"signIn_subheadline2 TextView \"{Texts.SignIn_Subheadline2}\"", screen);
            Assert.Contains($"signIn_subheadline3 TextView \"{Texts.SignIn_Subheadline3}\"", screen);
            Assert.Contains("[content_frame] SignInSelectMethodFragment", app.Do("tap signIn_signIn"));
        }

        // J04: the choice of method closes back to the welcome screen, and E-mail opens the e-mail step.
        [Fact]
        public void ChoiceOfMethodClosesAndOpensTheEmailStep()
        {
            using var api = new HelmetApiServer();
            using var app = new HostedApp(api.BaseUrl);
            app.WaitFor(Welcome);
            app.Do("tap signIn_signIn");
            // Closing removes the fragment from content_frame.
            Assert.DoesNotContain("content_frame", app.Do("tap signInSelectMethod_close"));
            app.Do("tap signIn_signIn");
            Assert.Contains("[content_frame] SignInWithEmailFragment", app.Do("tap signInSelectMethod_email"));
        }

        // J05: an empty e-mail shows "required" and keeps Next disabled; an e-mail the API knows goes on to the password step.
        [Fact]
        public void EmailStepRequiresTheAddressAndSendsAKnownAccountToThePasswordStep()
        {
            using var api = new HelmetApiServer();
            api.CreateAccount("ana@example.com");
            using var app = new HostedApp(api.BaseUrl);
            app.WaitFor(Welcome);
            app.Do("tap signIn_signIn");
            var screen = app.Do("tap signInSelectMethod_email");
            // The error shows before anything is typed.
            Assert.Contains($"signInWithEmail_error TextView \"{Texts.Form_RequiredField}\"", screen);
            Assert.Contains("signInWithEmail_next Button \"Next\" disabled", screen);
            app.Do("type signInWithEmail_email ana@example.com");
            app.Do("tap signInWithEmail_next");
            app.WaitFor("[content_frame] SignInWithEmailStep2Fragment");
        }

        // J06: a wrong password shows its error on the field; "forgot password" confirms, has the API mail the reset link and says so.
        [Fact]
        public void PasswordStepShowsAWrongPasswordAndSendsTheResetMail()
        {
            using var api = new HelmetApiServer();
            api.CreateAccount("ana@example.com");
            using var app = new HostedApp(api.BaseUrl);
            app.WaitFor(Welcome);
            foreach (var command in new[] { "tap signIn_signIn", "tap signInSelectMethod_email", "type signInWithEmail_email ana@example.com", "tap signInWithEmail_next" })
                app.Do(command);
            app.WaitFor("SignInWithEmailStep2Fragment");
            app.Do("type signInWithEmailStep2_password wrongpass1");
            app.Do("tap signInWithEmailStep2_next");
            app.WaitFor($"error \"{Texts.SignInWithEmail_InvalidPasswordBody}\"");

            app.Do("tap signInWithEmailStep2_forgot");
            app.Do("choose OK");
            app.WaitFor(Texts.SignInWithEmail_ResetPasswordDone);
            // The replacement API writes the reset mail to its output.
            Assert.Contains("Password reset mail to ana@example.com: jalvarex://recover-password?id=", api.Output);
        }

        // J08: Facebook signs up a new user with the names and birthday it gives (after the terms of use; My info shows the same date
        // west of UTC), and signs the same user in again.
        [Fact]
        public void FacebookSignsUpThenSignsIn() => SignUpThenSignIn("Facebook", "facebook", "01/15/1990");

        // J09: the same with Google, which gives no birthday; a new user whose first name is too long for the API gets its error.
        [Fact]
        public void GoogleSignsUpThenSignsIn() => SignUpThenSignIn("Google", "google", "", new string('A', 51));

        // J10: the reset mail's link opens the new password screen; different passwords show their error; Save sets the new password once.
        [Fact]
        public void RecoveryLinkSetsTheNewPassword()
        {
            using var api = new HelmetApiServer();
            api.CreateAccount("ana@example.com");
            // The reset is asked straight from the API, so its link exists before the app starts.
            api.Post("account/reset-password", new { Email = "ana@example.com" });
            using var app = new HostedApp(api.BaseUrl);
            app.WaitFor(Welcome);
            var link = Regex.Match(api.Output, @"jalvarex://recover-password\?id=\w+").Value;
            Assert.Contains("SignupRecoverPasswordFragment", app.Do("open " + link));
            app.Do("type signupRecoverPassword_password newpass12");
            Assert.Contains($"error \"{Texts.Form_PasswordsDifferent}\"", app.Do("type signupRecoverPassword_password2 newpass21"));
            app.Do("type signupRecoverPassword_password2 newpass12");
            app.Do("tap signupRecoverPassword_save");
            app.WaitFor(Texts.SignupRecoverPassword_PasswordChanged);
            Assert.DoesNotContain("SignupRecoverPasswordFragment", app.Do("choose OK"));
            // Checked against the API itself, not through the app.
            Assert.NotNull(api.Post("token", new { Type = "password", client_id = "ana@example.com", client_secret = "newpass12" })["AccessToken"]);

            // The same link a second time is refused.
            foreach (var command in new[] { "open " + link, "type signupRecoverPassword_password newpass34", "type signupRecoverPassword_password2 newpass34", "tap signupRecoverPassword_save" })
                app.Do(command);
            app.WaitFor($"error \"{Texts.ApiServer_GenericError}\"");
        }

        private static void SignUpThenSignIn(string button, string provider, string birthday, string refusedName = null)
        {
            using var api = new HelmetApiServer();
            // Runs west of UTC: My info must still show the provider's birthday unchanged.
            using var app = new HostedApp(api.BaseUrl, timeZone: "America/New_York");
            app.WaitFor(Welcome);
            app.Do("tap signIn_signIn");
            app.Do("tap " + button);
            app.Do("signin ana@example.com Ana Lopez " + birthday);
            app.WaitFor(Texts.SignUpWithEmail_AcceptUsageConditions);
            app.Do("choose OK");
            app.WaitFor("--- screen: HomeActivity");
            // The replacement API takes the provider's secret as base64 JSON holding the e-mail;
            // this signs in as the same user to read what was saved.
            var token = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"Email\":\"ana@example.com\"}"));
            var access = (string)api.Post("token", new { Type = provider, client_secret = token })["AccessToken"];
            var user = (JObject)api.Post("user/get", null, access)["User"];
            Assert.Equal(("Ana", "Lopez"), ((string)user["FirstName"], (string)user["LastName"]));

            OpenMenu(app);
            // Google gives no birthday, so the field must be empty.
            Assert.Contains($"myInfo_inputBirthDate TextInputEditText \"{birthday}\"", app.Do("tap menu_myInfo"));
            app.Do("back");
            app.Do("tap home_menu");
            app.Do("tap menu_logout");
            app.WaitFor(Expired);
            // The account now exists, so no terms of use are asked this time.
            foreach (var command in new[] { "choose OK", "tap signIn_signIn", "tap " + button, "signin ana@example.com Ana Lopez" })
                app.Do(command);
            app.WaitFor("--- screen: HomeActivity");
            if (refusedName == null)
                return;

            // A second app with its own data folder signs up another user.
            using var other = new HostedApp(api.BaseUrl);
            other.WaitFor(Welcome);
            // 51 characters is too long for the API's first name.
            foreach (var command in new[] { "tap signIn_signIn", "tap " + button, $"signin bob@example.com {refusedName} Lopez" })
                other.Do(command);
            other.WaitFor(Texts.SignUpWithEmail_AcceptUsageConditions);
            other.Do("choose OK");
            other.WaitFor(Texts.ApiServer_GenericError);
        }

        // The first Home of a run asks to connect the simulated helmet: decline it (it is not asked again), then open the menu.
        private static void OpenMenu(HostedApp app)
        {
            app.AnswerHelmet("Don't connect");
            app.Do("tap home_menu");
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalvarex.ApiModels.Entities;
using Jalvarex.ApiModels.Requests;
using Jalvarex.ApiSharedPcl.Entities;
using Jalvarex.Lib.Models.Bindings;
using Jalvarex.Lib.Resources;
using Jalvarex.Lib.Services;
using Jalvarex.ViewModels.Home;
using Jalvarex.ViewModels.Signup;
using MvvmCross;
using MvvmCross.Commands;
using Valvonix.Toolbox.Tools;
using Xunit;

namespace Jalvarex.Tests
{
    // The session against the replacement API: opened by the e-mail sign-up and sign-in screens, kept across a restart,
    // renewed or lost on 401, and the upload queue that needs it.
    [Collection("Mvx")]
    public class SessionTests
    {
        private static Task Run(IMvxCommand command) => ((IMvxAsyncCommand)command).ExecuteAsync();

        private static async Task Until(Func<Task<bool>> condition)
        {
            for (var i = 0; i < 200 && !await condition(); i++)
                await Task.Delay(100);
            Assert.True(await condition());
        }

        [Fact]
        public async Task EmailSignUpThenSignInStoreTheSessionAndGoHome()
        {
            using var server = new HelmetApiServer();
            using var app = new TestApp(server.BaseUrl);
            var email = Mvx.IoCConstruct<SignInWithEmailViewModel>();
            email.Email = "ana@example.com";
            await Run(email.NextCommand);
            var signUp = Assert.IsType<SignUpWithEmailViewModel>(app.Shown.Last());
            signUp.Password = "password1";
            await Run(signUp.NextCommand);
            Assert.IsType<HomeViewModel>(app.Shown.Last());
            Assert.Equal("ana@example.com", app.Session.User.Email);

            app.Session.ClearSession(false);
            Assert.IsType<SignInViewModel>(app.Shown.Last());
            Assert.False(app.Api.HasUserSession);

            await Run(email.NextCommand);
            var password = Assert.IsType<SignInWithEmailStep2ViewModel>(app.Shown.Last());
            password.Password = "password2";
            await Run(password.NextCommand);
            Assert.Equal(Texts.SignInWithEmail_InvalidPasswordBody, password.ModelState.Errors[nameof(password.Password)].Single());
            Assert.False(app.Api.HasUserSession);
            password.Password = "password1";
            await Run(password.NextCommand);
            Assert.IsType<HomeViewModel>(app.Shown.Last());

            var restarted = new TestApp(server.BaseUrl, app.Folder);
            Assert.Equal("ana@example.com", restarted.Session.User.Email);
            Assert.True((await restarted.Api.RefreshUser(CancellationToken.None)).IsSuccess);
        }

        [Fact]
        public void SignInEmailKeepsNextDisabledWithTheErrorUntilTheAddressIsValid()
        {
            using var app = new TestApp("http://127.0.0.1:9/");
            var email = Mvx.IoCConstruct<SignInWithEmailViewModel>();
            Assert.False(email.NextCommand.CanExecute(null));
            Assert.Equal(Texts.Form_RequiredField, email.ModelState.Errors[ModelState.GlobalError].Single());

            email.Email = new string('a', 190) + "@example.com";
            Assert.False(email.NextCommand.CanExecute(null));
            Assert.Equal(Texts.Form_FieldTooLong, email.ModelState.Errors[nameof(email.Email)].Single());

            email.Email = "ana@";
            Assert.False(email.NextCommand.CanExecute(null));
            Assert.Equal(Texts.Validation_Email_Invalid, email.ModelState.Errors[nameof(email.Email)].Single());

            email.Email = " ana@example.com ";
            Assert.True(email.NextCommand.CanExecute(null));
        }

        [Fact]
        public async Task ExpiredTokenIsRenewedOnceAndAFailedRenewalEndsTheSession()
        {
            using var server = new HelmetApiServer("--TokenLifetimeSeconds", "1");
            using var app = new TestApp(server.BaseUrl);
            Assert.True((await app.Api.CreateAccountWithPassword(new UserInfo { Email = "ana@example.com" }, "password1", CancellationToken.None)).IsSuccess);
            var firstToken = app.Session.AccessToken.Token;

            await Task.Delay(1500);
            var refreshed = await app.Api.RefreshUser(CancellationToken.None);
            Assert.True(refreshed.IsSuccess);
            Assert.Equal("ana@example.com", refreshed.User.Email);
            Assert.NotEqual(firstToken, app.Session.AccessToken.Token);

            var cms = new Rest { BaseAddress = new Uri(server.BaseUrl) };
            Assert.True((await cms.Post<ApiResult>("cms/delete-test-user", CancellationToken.None, new DeleteTestUserReq { Email = "ana@example.com" })).IsSuccess);
            Assert.False((await app.Api.RefreshUser(CancellationToken.None)).IsSuccess);
            Assert.Null(app.Session.User);
            var signIn = Assert.IsType<SignInViewModel>(app.Shown.Last());
            signIn.ViewAppearing();
            Assert.Equal(Texts.SignIn_SessionExpired_Body, app.Alerts.Single());
        }

        [Fact]
        public async Task UploadQueueSendsTheStoredTripAndCrashAlertAndKeepsThemWhileTheServerIsDown()
        {
            using var server = new HelmetApiServer();
            using var app = new TestApp(server.BaseUrl);
            await app.Api.CreateAccountWithPassword(new UserInfo { Email = "ana@example.com" }, "password1", CancellationToken.None);
            await app.Api.SetEmergencyContacts(new List<Contact> { new Contact { FirstName = "Bob", Phone = "+33612345678", IsCrashNotificationEnabled = true } }, CancellationToken.None);
            var storage = app.Session.SafeStorageService;
            using var queue = new SafeApiCallerService(storage, app, app.Api, app);

            var trip = new Trip { Id = 1, UniqueId = Guid.NewGuid() };
            queue.Send(trip, trip.Id);
            queue.SendPriority(new CrashAlert { Id = 1, UniqueId = Guid.NewGuid(), Trip = trip }, 1);
            await Until(async () => server.Output.Contains("Crash alert of") && (await storage.GetAll<Trip>()).Count == 0 && (await storage.GetAll<CrashAlert>()).Count == 0);
            Assert.Contains("sent to Bob", server.Output);

            server.Dispose();
            queue.Send(new Trip { Id = 2, UniqueId = Guid.NewGuid() }, 2);
            queue.SendPriority(new CrashAlert { Id = 2, UniqueId = Guid.NewGuid() }, 2);
            await Until(async () => (await storage.GetAll<Trip>()).Count == 1 && (await storage.GetLastCreated<Trip>()).obj == null);
            Assert.Single(await storage.GetAll<CrashAlert>());
        }
    }
}

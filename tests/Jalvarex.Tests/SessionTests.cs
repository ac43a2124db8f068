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
    // The session against the replacement API: the e-mail rules of the sign-in screen, and a token renewed or lost on 401.
    [Collection("Mvx")]
    public class SessionTests
    {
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
    }
}

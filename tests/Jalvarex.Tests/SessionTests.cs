using System.Threading;
using System.Threading.Tasks;
using Jalvarex.ApiModels.Entities;
using Jalvarex.ApiModels.Requests;
using Valvonix.Toolbox.Tools;
using Xunit;

namespace Jalvarex.Tests
{
    // The session against the replacement API: how it is opened, kept, renewed and lost.
    [Collection("Mvx")]
    public class SessionTests
    {
        [Fact]
        public async Task ExpiredTokenIsRenewedOnceAndAFailedRenewalEndsTheSession()
        {
            using var server = new HelmetApiServer("--TokenLifetimeSeconds", "1");
            using var app = new TestApp(server.BaseUrl);
            var created = await app.Api.CreateAccountWithPassword(new UserInfo { Email = "ana@example.com" }, "password1", CancellationToken.None);
            Assert.True(created.IsSuccess);
            var firstToken = app.Session.AccessToken.Token;

            await Task.Delay(1500);
            var refreshed = await app.Api.RefreshUser(CancellationToken.None);
            Assert.True(refreshed.IsSuccess);
            Assert.Equal("ana@example.com", refreshed.User.Email);
            Assert.NotEqual(firstToken, app.Session.AccessToken.Token);

            var cms = new Rest { BaseAddress = new System.Uri(server.BaseUrl) };
            Assert.True((await cms.Post<ApiResult>("cms/delete-test-user", CancellationToken.None, new DeleteTestUserReq { Email = "ana@example.com" })).IsSuccess);
            Assert.False((await app.Api.RefreshUser(CancellationToken.None)).IsSuccess);
            Assert.False(app.Api.HasUserSession);
            Assert.Null(app.Session.User);
        }
    }
}

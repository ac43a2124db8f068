using Xunit;

namespace Jalvarex.Tests
{
    // The start as a person sees it: the app on the Android host, pointed at the replacement API.
    public class StartTests
    {
        [Fact]
        public void TheAppStartsOnTheWelcomeScreen()
        {
            using var api = new HelmetApiServer();
            using var app = new HostedApp(api.BaseUrl);

            var screen = app.WaitFor("--- screen: SignInActivity");

            Assert.Contains("signIn_signIn Button \"Sign in\"", screen);
        }
    }
}

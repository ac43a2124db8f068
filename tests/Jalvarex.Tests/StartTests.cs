using System.IO;
using System.Linq;
using Xunit;

namespace Jalvarex.Tests
{
    // The start as a person sees it: the app on the Android host, pointed at the replacement API.
    public class StartTests
    {
        // The README's example script signs up a new user (J07: the API holds the account) and reaches Home; the next start finds the session and opens Home.
        [Fact]
        public void TheReadmeScriptSignsUpAndTheNextStartIsHome()
        {
            using var api = new HelmetApiServer();
            string data;
            using (var app = new HostedApp(api.BaseUrl))
            {
                app.WaitFor("--- screen: SignInActivity");
                foreach (var command in ReadmeScript())
                    Assert.DoesNotContain("\n! ", app.Do(command));
                app.WaitFor("--- screen: HomeActivity");
                data = app.DataFolder;
            }

            // The account is checked against the API after the app has closed, so it must live
            // there and not only in the app's data.
            Assert.NotNull(api.Post("token", new { Type = "password", client_id = "rider@example.com", client_secret = "secret123" })["AccessToken"]);
            // Reusing the first run's data folder lets this start find the saved session.
            using var again = new HostedApp(api.BaseUrl, data);
            again.WaitFor("--- screen: HomeActivity");
        }

        private static string[] ReadmeScript()
        {
            var root = new DirectoryInfo(System.AppContext.BaseDirectory);
            // Walks up from the test output folder to the README; if none is found, root becomes
            // null and the loop throws.
            while (!File.Exists(Path.Combine(root.FullName, "README.md")))
                root = root.Parent;
            return File.ReadAllLines(Path.Combine(root.FullName, "README.md"))
                .SkipWhile(l => !l.StartsWith("Example: sign up a new user")).SkipWhile(l => !l.StartsWith("    "))
                .TakeWhile(l => l.StartsWith("    ")).Select(l => l.Trim()).ToArray();
        }
    }
}

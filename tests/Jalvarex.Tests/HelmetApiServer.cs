using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jalvarex.Tests
{
    // Runs the replacement helmet API (stubs/HelmetApi, built with this project) on a free loopback port; Dispose stops it.
    public sealed class HelmetApiServer : IDisposable
    {
        private readonly Process process;
        private readonly List<string> output = new List<string>();

        // arguments: settings of the server, e.g. "--TokenLifetimeSeconds", "1"
        public HelmetApiServer(params string[] arguments)
        {
            // The build configuration is the parent of the test's output folder
            // (bin/<configuration>/<framework>), so the server is taken from the same build.
            var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up to the folder that holds Jalvarex.sln. If there is none, Parent becomes
            // null and the loop throws.
            while (!File.Exists(Path.Combine(root.FullName, "Jalvarex.sln")))
                root = root.Parent;
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(Path.Combine(root.FullName, "stubs", "HelmetApi", "bin", configuration, "net10.0", "HelmetApi.dll"));
            start.ArgumentList.Add("--urls");
            // Port 0 lets the system pick a free port. The chosen address is read back from the
            // server's console.
            start.ArgumentList.Add("http://127.0.0.1:0");
            foreach (var argument in arguments)
                start.ArgumentList.Add(argument);

            var listening = new TaskCompletionSource<string>();
            process = new Process { StartInfo = start };
            process.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null)
                    return;
                // Output is read from the test thread while this handler runs on another, hence
                // the lock.
                lock (output)
                    output.Add(e.Data);
                // 18 is the length of "Now listening on: ", so the rest of the line is the
                // address. A trailing "/" is added so paths can be appended directly.
                var at = e.Data.IndexOf("Now listening on: ", StringComparison.Ordinal);
                if (at >= 0)
                    listening.TrySetResult(e.Data.Substring(at + 18).Trim() + "/");
            };
            process.Start();
            process.BeginOutputReadLine();
            // If no address appears within 30 seconds, the process is killed before throwing.
            if (!listening.Task.Wait(TimeSpan.FromSeconds(30)))
            {
                Dispose();
                throw new TimeoutException("the replacement API did not start");
            }
            BaseUrl = listening.Task.Result;
        }

        public string BaseUrl { get; }

        // What the server printed so far (SMS codes, recovery links, crash alerts).
        public string Output
        {
            get
            {
                lock (output)
                    return string.Join("\n", output);
            }
        }

        // Lets the server run until its console shows all the texts (20 seconds at most unless told).
        public void WaitFor(params string[] texts) => WaitFor(20, texts);

        public void WaitFor(int seconds, params string[] texts)
        {
            var watch = Stopwatch.StartNew();
            // Output is rebuilt on each check, so texts printed across several lines also match.
            while (!texts.All(Output.Contains))
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException($"the API never printed \"{string.Join("\", \"", texts)}\":\n{Output}");
                Thread.Sleep(200);
            }
        }

        // Calls an operation of the API as the app would (a POST of JSON, with a Bearer token when given) and returns its answer.
        public JObject Post(string path, object body = null, string token = null)
        {
            using var client = new HttpClient();
            var request = new HttpRequestMessage(HttpMethod.Post, BaseUrl + path)
            {
                Content = new StringContent(JsonConvert.SerializeObject(body ?? new object()), Encoding.UTF8, "application/json")
            };
            if (token != null)
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            // Sent synchronously; a status other than success throws instead of returning an
            // answer.
            var answer = client.Send(request);
            answer.EnsureSuccessStatusCode();
            return JObject.Parse(answer.Content.ReadAsStringAsync().Result);
        }

        // Creates an account with a password and returns its access token.
        public string CreateAccount(string email, string password = "secret123")
        {
            var answer = Post("account/create", new { User = new { Email = email }, Auth = new { Type = "password", client_secret = password } });
            // An answer without AccessToken fails, and the whole answer goes into the message.
            return (string)answer["AccessToken"] ?? throw new InvalidOperationException(answer.ToString());
        }

        // Stopping again does nothing.
        public void Dispose()
        {
            // Kills the whole process tree, then waits for it to exit.
            process.Kill(true);
            process.WaitForExit();
        }
    }
}

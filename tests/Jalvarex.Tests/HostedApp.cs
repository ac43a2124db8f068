using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Jalvarex.Tests
{
    // Runs the app on the Android host (stubs/AndroidHost, built with this project) as a person uses it: pointed at the given API,
    // with a data folder of its own (pass DataFolder again, after Dispose, to start the app a second time on the same data), in the
    // phone's language and region when a locale is given (e.g. "fr_FR.UTF-8"), in its time zone when one is given (e.g. "America/New_York").
    // Do sends a command and returns what the host printed for it: "! …" lines, then the screen ("--- screen: …" to "--- end").
    public sealed class HostedApp : IDisposable
    {
        /// <summary>
        /// Only "--- end" lines on the host's output count as screens; the same text on the error
        /// stream does not.
        /// </summary>
        private const string End = "--- end";
        private readonly Process process;
        private readonly List<string> output = new List<string>();
        private readonly List<string> log = new List<string>();
        private int screens;

        public HostedApp(string apiUrl, string dataFolder = null, string locale = null, string timeZone = null)
        {
            DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("jalvarex-app").FullName;
            // The folder above the test's output folder (e.g. Debug in bin/Debug/net10.0), so the
            // host is taken from the same build configuration.
            var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test's output folder to the folder holding the solution, where
            // stubs/ lives.
            while (!File.Exists(Path.Combine(root.FullName, "Jalvarex.sln")))
                root = root.Parent;
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            start.ArgumentList.Add(Path.Combine(root.FullName, "stubs", "AndroidHost", "bin", configuration, "net10.0", "AndroidHost.dll"));
            start.ArgumentList.Add("--data");
            start.ArgumentList.Add(DataFolder);
            start.Environment["JALVAREX_API_URL"] = apiUrl;
            if (locale != null)
                start.Environment["LC_ALL"] = locale;
            if (timeZone != null)
                start.Environment["TZ"] = timeZone;
            process = new Process { StartInfo = start };
            process.OutputDataReceived += (s, e) => Received(output, e.Data);
            process.ErrorDataReceived += (s, e) => Received(log, e.Data);
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // The host prints a first screen on its own at start; reading it here makes the next
            // Do wait for the screen after it.
            Screen = Next(0);
        }

        public string DataFolder { get; }

        // The last screen printed, with the "! …" lines before it.
        public string Screen { get; private set; }

        // All the host printed, then the app's log.
        public string Output
        {
            get
            {
                lock (output)
                    return string.Join("\n", output) + "\n--- log\n" + string.Join("\n", log);
            }
        }

        public string Do(string command)
        {
            // The count is taken before the command is written: read afterwards, a quick reply
            // could already be counted and Do would wait for the screen after it.
            int seen;
            lock (output)
                seen = screens;
            process.StandardInput.WriteLine(command);
            return Screen = Next(seen);
        }

        // Lets the app run until the screen shows the text (a few seconds at most).
        public string WaitFor(string text, int seconds = 20)
        {
            var watch = Stopwatch.StartNew();
            while (!Screen.Contains(text))
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException($"the screen never showed \"{text}\":\n{Output}");
                // Each round lets the host run 200 ms and brings back a fresh screen to check.
                Do("wait 200");
            }
            return Screen;
        }

        // Signs in through the app's e-mail screens with an account the API already holds, and waits for Home.
        public string SignIn(string email, string password = "secret123")
        {
            WaitFor("--- screen: SignInActivity");
            foreach (var command in new[] { "tap signIn_signIn", "tap E-mail", "type signInWithEmail_email " + email, "tap signInWithEmail_next",
                "type signInWithEmailStep2_password " + password, "tap signInWithEmailStep2_next" })
                Do(command);
            return WaitFor("--- screen: HomeActivity");
        }

        // Answers Home's question about the nearby simulated helmet (asked on the first Home of a run) with the button given.
        public string AnswerHelmet(string button)
        {
            WaitFor("A new helmet is nearby");
            return Do("choose " + button);
        }

        // Answers yes to the nearby helmet, and no to its firmware update; returns Home once it shows the trip's Start.
        public string ConnectHelmet()
        {
            AnswerHelmet("Connect");
            WaitFor("A new firmware is available");
            Do("choose Cancel");
            return WaitFor("home_start");
        }

        public void Dispose()
        {
            try
            {
                // Writing fails with IOException once the host has already stopped and closed its
                // input.
                process.StandardInput.WriteLine("quit");
            }
            catch (IOException)
            {
            }
            // Ten seconds to quit on its own, then the host and its child processes are killed.
            if (!process.WaitForExit(10000))
                process.Kill(true);
            // Without a timeout this also waits until the redirected output has been read to its
            // end.
            process.WaitForExit();
        }

        private void Received(List<string> lines, string line)
        {
            if (line == null)
                return;
            // One lock on output guards both lists and the screen count, so Output and Next see
            // them together, and Next's Monitor.Wait on output is woken here.
            lock (output)
            {
                lines.Add(line);
                if (lines == output && line == End)
                    screens++;
                // Every line wakes Next, log lines too, so it checks again for a screen or a
                // stopped host.
                Monitor.PulseAll(output);
            }
        }

        // Waits for the screen after the first `seen` ones; what the host printed after the previous screen comes with it.
        private string Next(int seen)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                lock (output)
                {
                    if (screens > seen)
                    {
                        var ends = output.Select((line, i) => (line, i)).Where(x => x.line == End).Select(x => x.i).ToList();
                        var from = seen == 0 ? 0 : ends[seen - 1] + 1;
                        return string.Join("\n", output.Skip(from).Take(ends[seen] - from + 1));
                    }
                    // Waits in 500 ms slices so a host that stops without printing is noticed, and
                    // gives up after 60 seconds in all.
                    if (!process.HasExited && watch.Elapsed.TotalSeconds < 60)
                    {
                        Monitor.Wait(output, 500);
                        continue;
                    }
                }
                // Lets a stopping host finish, so the message says whether it stopped.
                process.WaitForExit(1000);
                throw new InvalidOperationException($"the app printed no screen{(process.HasExited ? " and stopped" : "")}:\n{Output}");
            }
        }
    }
}

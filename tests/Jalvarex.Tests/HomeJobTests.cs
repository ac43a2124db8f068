using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace Jalvarex.Tests
{
    // The Home screen's jobs as a rider does them: the helmet, the lights, trips and crashes, on the Android host and the replacement API.
    public class HomeJobTests
    {
        private const string Email = "rider@example.com";

        // J12: Home shows no helmet, then the paired helmet's name and battery, the map follows the rider, the call to action opens My info;
        // with the phone's location turned off it asks for location.
        [Fact]
        public void HomeShowsTheHelmetItsBatteryTheMapAndTheCallToAction()
        {
            using var api = new HelmetApiServer();
            api.CreateAccount(Email);
            using var app = new HostedApp(api.BaseUrl);
            var screen = app.SignIn(Email);
            Assert.Contains("home_noDevice TextView \"No helmet\"", screen);
            // "---" stands for the battery while no helmet is connected.
            Assert.Contains("home_battery TextView \"---\"", screen);

            // Set before connecting, so the first reading shown is 15%.
            app.Do("helmet battery 15");
            screen = app.ConnectHelmet();
            Assert.Contains("home_jalvarexName TextView \"JALVAREX\"", screen);
            Assert.Contains("home_battery TextView \"15%\"", screen);
            Assert.DoesNotContain("No helmet", screen);
            Assert.Contains("mapView_scaleView MapScaleView \"50 m\"", app.Do("gps 48.85 2.35 12"));

            // Waited for, since the call to action may appear only some time after Home.
            app.WaitFor("home_cto Button \"Enter your phone number to activate your subscription\"");
            screen = app.Do("tap home_cto");
            Assert.Contains("[content_frame] MyInfoFragment", screen);
            // Once the phone number step is reached, the call to action moves on to eCall.
            Assert.Contains("home_cto Button \"Turn on eCall\"", screen);
            Assert.Contains("home_cto Button \"Allow location access\"", app.Do("gps off"));
        }

        // J13: a trip starts, counts, pauses, resumes, stops on the run ended screen, resumes on Close, ends with the helmet; the API gets it.
        [Fact]
        public void ATripIsRecordedPausedResumedEndedAndUploaded()
        {
            using var api = new HelmetApiServer();
            using var app = SignedInAndConnected(api);
            StartTrip(app);
            app.Do("gps 48.851 2.35 12");
            // Only the points after the start count: 48.851 to 48.852 is 0.001° of latitude, about
            // 111 m. It is shown as 0.11 km and sent as 111 m.
            Assert.Contains("home_rideDistance TextView \"0.11 km\"", app.Do("gps 48.852 2.35 12"));
            Assert.Contains("home_pause Button \"Resume\"", app.Do("tap home_pause"));
            Assert.Contains("home_pause Button \"Pause\"", app.Do("tap home_pause"));

            var screen = app.Do("tap home_stop");
            Assert.Contains("[content_screen] RunEndedFragment", screen);
            Assert.Contains("runEnded_distance TextView \"0.11 km\"", screen);
            screen = app.Do("tap runEnded_close");
            Assert.DoesNotContain("RunEndedFragment", screen);
            // Close on the run ended screen resumes the trip, so Pause shows again.
            Assert.Contains("home_pause Button \"Pause\"", screen);

            // Turning the helmet off ends the trip, with the reason JalvarexDisconnected on the
            // API.
            Assert.Contains("No helmet", app.Do("helmet off"));
            api.WaitFor($"of {Email}: ended, JalvarexDisconnected", ": 111 m, ended", "Position 48.852, 2.35 of trip");
        }

        // J14: the light buttons set the helmet's lights (hazard, side lights off, brake) and the screen shows which are on.
        [Fact]
        public void LightButtonsSetTheHelmetsLights()
        {
            using var api = new HelmetApiServer();
            using var app = SignedInAndConnected(api);

            app.Do("tap Hazard lights");
            var screen = app.WaitFor("helmet: Warning");
            Assert.Contains("home_warningLightOn", screen);
            Assert.DoesNotContain("home_breakLightOn", screen);
            app.Do("tap Side lights");
            // Side lights off: the helmet gets LightOff and the indicator goes away.
            Assert.DoesNotContain("home_sideLightOn", app.WaitFor("helmet: LightOff"));
            app.Do("tap Brake light");
            // Brake replaces the hazard mode, so only one of these indicators is on at a time.
            screen = app.WaitFor("helmet: DetectBreak");
            Assert.Contains("home_breakLightOn", screen);
            Assert.DoesNotContain("home_warningLightOn", screen);
        }

        // J15: a helmet crash during a trip opens the accident screen with its alarm and the emergency number of the country (here the
        // United Kingdom); confirmed, the alert reaches the contact with the position; left unanswered, the alert goes at the end of the
        // countdown with a silent notification.
        [Fact]
        public void AHelmetCrashOpensTheAccidentScreenAndTheAlertReachesTheContact()
        {
            using var api = new HelmetApiServer();
            using var app = SignedInAndConnected(api, withContact: true);
            EnableEcall(app);
            StartTrip(app);
            // A position in the United Kingdom, which gives emergency number 112 on the accident
            // screen.
            app.Do("gps 51.501 -0.12 12");

            app.Do("helmet crash");
            var screen = app.WaitFor("Call the emergency services (112)");
            Assert.Contains("[fContentHomeFull] AccidentFragment", screen);
            Assert.Contains("notification", screen);
            Assert.Contains("Crash detected", screen);
            Assert.Contains("accident_titleLine2 TextView \"Alert sent\"", app.Do("tap accident_confirm"));
            // The contact set with crash notification and location sharing gets the alert with
            // this position.
            api.WaitFor($"({Email}) sent to Bob", ", at 51.501, -0.12");

            app.Do("tap accident_close");
            app.Do("helmet crash");
            // Left unanswered this time. 130 seconds leaves room for the whole countdown, and the
            // notification has no sound line.
            Assert.DoesNotContain("sound:", app.WaitFor("\"Crash alert sent\"", 130));
        }

        // J27: the helmet nearby is paired on the rider's yes, reconnects by itself after a lost link, and is known at the next start.
        [Fact]
        public void TheHelmetIsPairedOnceAndReconnectsByItself()
        {
            using var api = new HelmetApiServer();
            string data;
            using (var app = SignedInAndConnected(api))
            {
                Assert.Contains("No helmet", app.Do("helmet disconnect"));
                app.WaitFor("home_start");
                data = app.DataFolder;
            }

            // Same data folder, so the pairing stored by the first run lets the new app reconnect
            // without asking.
            using var again = new HostedApp(api.BaseUrl, data);
            Assert.Contains("home_battery TextView \"87%\"", again.WaitFor("home_start"));
            // Checked in the whole output: the question must never have been raised.
            Assert.DoesNotContain("A new helmet is nearby", again.Output);
        }

        // J29: the location service starts with the trip (its ongoing notification), stops on pause and starts again; back and OK on
        // Home end the trip (ApplicationClosed) and leave the app.
        [Fact]
        public void TheLocationServiceRunsWhileTheTripRecords()
        {
            using var api = new HelmetApiServer();
            using var app = SignedInAndConnected(api);
            StartTrip(app);
            // Read from Output, since the ongoing notification does not show on the screen.
            Assert.Contains("\"Trip running\" \"Your trip is being recorded.\"", app.Output);

            app.Do("tap home_pause");
            // Resuming starts the location service again, with its notification.
            Assert.Contains("\"Trip running\"", app.Do("tap home_pause"));
            app.Do("back");
            app.WaitFor("Stop it and quit the app?");
            app.Do("choose OK");
            app.WaitFor("--- screen: (none)");
            api.WaitFor($"of {Email}: ended, ApplicationClosed");
        }

        // J30: what a trip records while the API can't be reached stays queued and reaches the API once it is back; the helmet's
        // speeds, before and after a crash, wait for their trip instead of being sent again and again meanwhile.
        [Fact]
        public void ATripRecordedWhileTheApiIsDownReachesItOnceBack()
        {
            using var api = new HelmetApiServer();
            using var link = new Link(api.BaseUrl);
            // The app reaches the API only through the link; account and contact calls in the
            // helper go to the API directly.
            using var app = SignedInAndConnected(api, link.Url);
            EnableEcall(app);
            // Counts the occurrences of a text in the app's output: n pieces mean n-1 occurrences.
            int Runs(string send) => app.Output.Split(send).Length - 1;

            link.Down();
            StartTrip(app);
            app.Do("gps 48.851 2.35 12");
            app.Do("helmet acc 3");
            app.Do("tap home_pause");
            app.Do("wait 1000");
            // One second after a pause, nothing of the running trip has reached the API while the
            // link is down.
            Assert.DoesNotContain($"of {Email}: running", api.Output);
            app.Do("tap home_pause");
            app.Do("gps 48.852 2.35 12");
            app.Do("helmet crash");
            app.WaitFor("AccidentFragment");
            app.Do("helmet acc 3");
            app.Do("wait 1000");
            // Between 1 and 20 attempts each: the speeds are tried, then wait for their trip
            // instead of being sent again constantly.
            Assert.InRange(Runs("SAC SendMaybeSpeeds"), 1, 20);
            Assert.InRange(Runs("SAC SendCrashSpeeds"), 1, 20);

            link.Up();
            // 40 seconds, for the queued trip to be sent once the link is back.
            api.WaitFor(40, $"of {Email}: running", " m, ended");
        }

        // J35: the debug button raises a crash during a trip: the helmet gets the crash mode, the alert goes out; cancel stops it and resumes.
        [Fact]
        public void SimulateACrashRaisesTheAlertAndCancelResumesTheTrip()
        {
            using var api = new HelmetApiServer();
            using var app = SignedInAndConnected(api, withContact: true);
            EnableEcall(app);
            StartTrip(app);
            app.Do("gps 48.851 2.35 12");

            app.Do("tap Simulate a crash");
            // The helmet's CrashTriggered mode and the accident screen both follow the debug tap.
            Assert.Contains("[fContentHomeFull] AccidentFragment", app.WaitFor("helmet: CrashTriggered"));
            api.WaitFor("sent to Bob");
            var screen = app.Do("tap accident_cancel");
            Assert.DoesNotContain("AccidentFragment", screen);
            api.WaitFor($"Crash alert of {Email} cancelled");
            // After cancel, the trip runs again and the helmet is back to brake detection.
            Assert.Contains("home_pause Button \"Pause\"", app.WaitFor("helmet: DetectBreak"));
        }

        /// <summary>
        /// url is the API address the app uses (the API itself unless a Link is given). withContact
        /// registers Bob, who gets crash alerts with the location, before signing in.
        /// </summary>
        private static HostedApp SignedInAndConnected(HelmetApiServer api, string url = null, bool withContact = false)
        {
            var token = api.CreateAccount(Email);
            if (withContact)
                api.Post("user/contacts/set", new { Contacts = new[] { new { FirstName = "Bob", Phone = "+33612345678", IsCrashNotificationEnabled = true, IsLocationShared = true } } }, token);
            var app = new HostedApp(url ?? api.BaseUrl);
            app.SignIn(Email);
            app.ConnectHelmet();
            return app;
        }

        private static void EnableEcall(HostedApp app)
        {
            foreach (var command in new[] { "tap Menu", "tap menu_settings", "tap eCall language", "check ecallInfo_enableEcall", "back", "back" })
                app.Do(command);
        }

        private static void StartTrip(HostedApp app)
        {
            // A position is given before Start, so the trip begins from a known point.
            app.Do("gps 48.85 2.35 12");
            app.Do("tap Start");
            app.WaitFor("RunStartingFragment");
            app.Do("tap runStarting");
        }

        // The app's way to the API, through a port that Down closes (its connections cut, new ones refused) and Up opens again.
        private sealed class Link : IDisposable
        {
            private readonly int apiPort;
            private readonly List<TcpClient> open = new List<TcpClient>();
            /// <summary>
            /// Port 0: the system picks a free port, which Url then keeps for the link's whole
            /// life.
            /// </summary>
            private TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

            public Link(string apiUrl)
            {
                apiPort = new Uri(apiUrl).Port;
                listener.Start();
                Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
                // Not awaited; the loop ends when the listener is stopped.
                _ = Accept(listener);
            }

            public string Url { get; }

            public void Down()
            {
                // Stopping the listener ends Accept's loop. Disposing the open sockets cuts
                // connections the app already holds.
                listener.Stop();
                lock (open)
                {
                    open.ForEach(c => c.Dispose());
                    open.Clear();
                }
            }

            public void Up()
            {
                // Reopens on the same port, so the Url the app was given stays valid.
                listener = new TcpListener(IPAddress.Loopback, new Uri(Url).Port);
                listener.Start();
                _ = Accept(listener);
            }

            public void Dispose() => Down();

            private async Task Accept(TcpListener from)
            {
                // Stopping the listener makes the pending accept throw; the empty catch then ends
                // the loop without error.
                try
                {
                    while (true)
                    {
                        var app = await from.AcceptTcpClientAsync();
                        // Each app connection gets its own connection to the API.
                        var server = new TcpClient();
                        await server.ConnectAsync(IPAddress.Loopback, apiPort);
                        // Down runs on the test thread while this loop adds connections, hence the
                        // lock.
                        lock (open)
                            open.AddRange(new[] { app, server });
                        // Copies both ways. When either direction ends, both sockets are closed.
                        _ = Task.WhenAny(app.GetStream().CopyToAsync(server.GetStream()), server.GetStream().CopyToAsync(app.GetStream()))
                            .ContinueWith(t => { app.Dispose(); server.Dispose(); });
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}

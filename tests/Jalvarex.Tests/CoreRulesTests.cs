using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jalvarex.Lib.Resources;
using Jalvarex.Lib.Services;
using Valvonix.Toolbox;
using Valvonix.Toolbox.Tools;
using Xunit;

namespace Jalvarex.Tests
{
    // The rules of the core that the screens rest on: phone validation (sign-in and profile), errors of the REST client, and the
    // toolbox's observables that its services and view models rest on.
    public class CoreRulesTests
    {
        [Fact]
        public async Task PhoneNumbersAreValidatedAndFormattedInternationally()
        {
            var validation = new ValidationService(CancellationToken.None);
            // Called before InitTask is awaited; this input is still rejected, and the message
            // comes from Texts.
            Assert.Equal(new[] { Texts.Validation_Phone_Invalid }, validation.ValidatePhoneNumber("06 12 ab", _ => { }));

            // Full parsing is checked only after InitTask. On success the callback gets the E.164
            // form: "+33 6 12 34 56 78" gives "+33612345678".
            await validation.InitTask;
            string e164 = null;
            Assert.Empty(validation.ValidatePhoneNumber("+33 6 12 34 56 78", p => e164 = p));
            Assert.Equal("+33612345678", e164);
            Assert.Equal(new[] { "Invalid phone number" }, validation.ValidatePhoneNumber("+33 6 12", p => e164 = p));

            // With region "fr", a national number gains +33 and international spacing. "12" is too
            // short to parse.
            Assert.True(validation.TryParsePhoneNumber("06 12 34 56 78", "fr", out var full));
            Assert.Equal("+33 6 12 34 56 78", full);
            Assert.False(validation.TryParsePhoneNumber("12", "fr", out full));
            // The parts come back as a Tuple of national number, then country prefix.
            Assert.Equal(System.Tuple.Create("612345678", "+33"), validation.SeparatePhoneParts("+33612345678", false));
        }

        // An async handler's failure after its await reaches the error callback given with it.
        [Fact]
        public async Task AsyncHandlersReportTheirFailures()
        {
            Action<int> fire = null;
            // The subscribe function keeps the observer it is given, so the test can fire values
            // by hand.
            var source = new Observable<int>((Func<Action<int>, Action>)(f => { fire = f; return () => { }; }));
            var gate = new TaskCompletionSource();
            var errors = new ConcurrentQueue<Exception>();
            Func<int, Task> handler = async i => { await gate.Task; throw new InvalidOperationException(); };
            // Subscribed both through the Observable's own method and through IObservable, so two
            // failures are expected.
            source.Subscribe(handler, errors.Enqueue);
            ((IObservable<int>)source).Subscribe(handler, errors.Enqueue);
            fire(1);
            // Released only after firing, so the throw happens after the handler's await and not
            // while fire runs.
            gate.SetResult();
            // Polls for up to about a second for both errors, since they arrive on other threads.
            for (var i = 0; i < 100 && errors.Count < 2; i++)
                await Task.Delay(10);
            Assert.Equal(2, errors.Count);
        }

        // A server's broken JSON answer to a signed-in call fails it without the access token in the error's text.
        [Fact]
        public async Task ABrokenJsonAnswerFailsTheCallWithoutTheAccessToken()
        {
            var rest = new Rest(() => new HttpClient(new BrokenJsonServer())) { BaseAddress = new Uri("http://127.0.0.1/") };
            var result = await rest.Request<ApiResult>("user/get", new RequestOptions { AccessToken = "a1b2c3d4" });
            Assert.DoesNotContain("a1b2c3d4", result.ErrorText);
            Assert.Contains("bad json received from user/get", result.ErrorText);
        }

        /// <summary>
        /// Answers every request with status 200 and a cut-off JSON body.
        /// </summary>
        private sealed class BrokenJsonServer : HttpMessageHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancel) =>
                Task.FromResult(new HttpResponseMessage { Content = new StringContent("{\"User\":", Encoding.UTF8, "application/json") });
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Jalvarex.Lib.Resources;
using Jalvarex.Lib.Services;
using Valvonix.Toolbox;
using Xunit;

namespace Jalvarex.Tests
{
    // The rules of the core's phone validation that the sign-in and profile screens rest on, and of the toolbox's observables that
    // its services and view models rest on.
    public class CoreRulesTests
    {
        [Fact]
        public async Task PhoneNumbersAreValidatedAndFormattedInternationally()
        {
            var validation = new ValidationService(CancellationToken.None);
            Assert.Equal(new[] { Texts.Validation_Phone_Invalid }, validation.ValidatePhoneNumber("06 12 ab", _ => { }));

            await validation.InitTask;
            string e164 = null;
            Assert.Empty(validation.ValidatePhoneNumber("+33 6 12 34 56 78", p => e164 = p));
            Assert.Equal("+33612345678", e164);
            Assert.Equal(new[] { "Invalid phone number" }, validation.ValidatePhoneNumber("+33 6 12", p => e164 = p));

            Assert.True(validation.TryParsePhoneNumber("06 12 34 56 78", "fr", out var full));
            Assert.Equal("+33 6 12 34 56 78", full);
            Assert.False(validation.TryParsePhoneNumber("12", "fr", out full));
            Assert.Equal(System.Tuple.Create("612345678", "+33"), validation.SeparatePhoneParts("+33612345678", false));
        }

        // An async handler's failure after its await reaches the error callback given with it.
        [Fact]
        public async Task AsyncHandlersReportTheirFailures()
        {
            Action<int> fire = null;
            var source = new Observable<int>((Func<Action<int>, Action>)(f => { fire = f; return () => { }; }));
            var gate = new TaskCompletionSource();
            var errors = new ConcurrentQueue<Exception>();
            Func<int, Task> handler = async i => { await gate.Task; throw new InvalidOperationException(); };
            source.Subscribe(handler, errors.Enqueue);
            ((IObservable<int>)source).Subscribe(handler, errors.Enqueue);
            fire(1);
            gate.SetResult();
            for (var i = 0; i < 100 && errors.Count < 2; i++)
                await Task.Delay(10);
            Assert.Equal(2, errors.Count);
        }
    }
}

using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Jalvarex.Lib.Models.Bindings;
using Jalvarex.Lib.Resources;
using Jalvarex.Lib.Services;
using MvvmCross.Commands;
using Valvonix.Toolbox.Mvvmcross.Tools;
using Valvonix.Toolbox.Tools;
using Xunit;

namespace Jalvarex.Tests
{
    // The rules of the core's form validation and timers that the sign-in, profile and crash screens rest on.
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

        [Fact]
        public void ApiErrorsBecomeMessagesOfTheServerTexts()
        {
            var model = new ModelState(CancellationToken.None);
            model.AddApiError("A", new ApiResult { ErrorCode = ApiErrorCode.TaskCanceledException });
            model.AddApiError("B", new ApiResult { ErrorCode = ApiErrorCode.UnknownError, ResponseStatusCode = HttpStatusCode.InternalServerError });
            model.AddApiError("C", new ApiResult { ErrorCode = ApiErrorCode.NetworkError });
            model.AddApiError("D", new ApiResult { ErrorCode = ApiErrorCode.SignInUserInvalidCredentials });
            Assert.Equal("The server took too long to answer. Please try again.", model.Errors["A"][0]);
            Assert.Equal(Texts.ApiServer_InternalServerError, model.Errors["B"][0]);
            Assert.Equal(Texts.ApiServer_GenericError, model.Errors["C"][0]);
            Assert.Equal(Texts.SignInWithEmail_InvalidPasswordBody, model.Errors["D"][0]);
            Assert.False(model.IsValid);
        }

        [Fact]
        public void ValidationGroupReplacesTheErrorsAndNotifiesOnceAtItsEnd()
        {
            var model = new ModelState(CancellationToken.None);
            var validated = 0;
            model.Validated += (s, e) => validated++;
            using (model.StartValidationGroup())
            {
                model.AddModelError("Email", "bad");
                model.AddModelError("Email", new List<string> { "worse" });
                model.AddModelError("Password", new List<string>());
                Assert.Equal(0, validated);
            }
            Assert.Equal(1, validated);
            Assert.Equal(new[] { "bad", "worse" }, model.Errors["Email"]);
            Assert.False(model.Errors.ContainsKey("Password"));

            using (model.StartValidationGroup())
            {
            }
            Assert.True(model.IsValid);
            Assert.Equal(2, validated);
        }

        [Fact]
        public async Task Timer2FiresEveryPeriodUntilCancelled()
        {
            var ticks = 0;
            var third = new TaskCompletionSource<bool>();
            var timer = new Timer2(state =>
            {
                if (Interlocked.Increment(ref ticks) == 3)
                    third.TrySetResult(true);
            }, null, 10, 20, false);
            Assert.Same(third.Task, await Task.WhenAny(third.Task, Task.Delay(5000)));
            timer.Cancel();
            var fired = Volatile.Read(ref ticks);
            await Task.Delay(150);
            Assert.Equal(fired, Volatile.Read(ref ticks));
            timer.Dispose();
        }

        [Fact]
        public async Task PreventRepeatCommandIgnoresRunsWhileOneIsRunning()
        {
            IMvxAsyncCommand command = null;
            var gate = new TaskCompletionSource<bool>();
            int runs = 0, changes = 0;
            MvxPreventRepeatCommand.Create(ref command, async () =>
            {
                runs++;
                await gate.Task;
            }, null);
            command.CanExecuteChanged += (s, e) => changes++;
            var first = command.ExecuteAsync();
            Assert.False(command.CanExecute(null));
            await command.ExecuteAsync();
            command.Execute();
            Assert.Equal(1, runs);
            gate.SetResult(true);
            await first;
            Assert.True(command.CanExecute(null));
            Assert.Equal(2, changes);
            await command.ExecuteAsync();
            Assert.Equal(2, runs);

            string picked = null;
            MvxPreventRepeatCommand<string>.Create(ref command, p => picked = p, p => p != "no");
            command.Execute("no");
            Assert.Null(picked);
            command.Execute("yes");
            Assert.Equal("yes", picked);
        }
    }
}

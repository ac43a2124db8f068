/*
 * Collects validation messages per key and tells listeners when they change. A message added while
 * no validation group is open notifies at once, but one added inside a group waits for the group
 * to end. StartValidationGroup takes a text snapshot of the errors and clears the key, or every
 * key when it is null. It returns a handle whose Dispose notifies only if the snapshot differs or
 * forceNotify was set. Notify raises PropertyChanged for Errors and IsValid, then Validated, and
 * stays silent once the constructor's token is cancelled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using Jalvarex.Lib.Resources;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.Lib.Models.Bindings
{
    /// <summary>
    /// Errors of a form, per property name. Errors added inside a validation group are notified when the group ends.
    /// </summary>
    public class ModelState : INotifyPropertyChanged
    {
        public const string GlobalError = nameof(GlobalError);

        private readonly CancellationToken cancel;
        /// <summary>
        /// Number of open validation groups. AddModelError notifies only at zero, so inside nested
        /// groups only the groups' own Dispose can notify.
        /// </summary>
        private int groupDepth;

        public ModelState(CancellationToken cancel)
        {
            this.cancel = cancel;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler Validated;

        public Dictionary<string, List<string>> Errors { get; } = new Dictionary<string, List<string>>();

        public bool IsValid => Errors.Count == 0;

        public IDisposable StartValidationGroup(string key = null, bool forceNotify = false)
        {
            // Taken before the clear, so a group that re-adds the same messages ends without a
            // notification: "Email:bad" before, cleared, "bad" added again, and both descriptions
            // match.
            var before = Describe();
            Clear(key, false);
            groupDepth++;
            return new ValidationGroup(() =>
            {
                // Decremented before the comparison, so a notification from this Dispose still
                // goes out when this was the outermost group.
                groupDepth--;
                if (forceNotify || before != Describe())
                    Notify();
            });
        }

        public void Clear(string key, bool notify)
        {
            if (key == null)
                Errors.Clear();
            else
                Errors.Remove(key);
            if (notify)
                Notify();
        }

        public void AddModelError(string key, string message)
        {
            AddModelError(key, new[] { message });
        }

        public void AddModelError(string key, IEnumerable<string> messages)
        {
            // Enumerated once into a list. Empty input returns before any entry is created, so an
            // empty key never makes IsValid false.
            var list = messages.ToList();
            if (list.Count == 0)
                return;
            if (!Errors.TryGetValue(key, out var errors))
                Errors[key] = errors = new List<string>();
            errors.AddRange(list);
            if (groupDepth == 0)
                Notify();
        }

        public void AddApiError(string key, ApiResult result)
        {
            string message;
            switch (result.ErrorCode)
            {
                case ApiErrorCode.Cancelled:
                    message = Texts.ApiServer_Timeout;
                    break;
                case ApiErrorCode.SignInUserInvalidCredentials:
                    message = Texts.SignInWithEmail_InvalidPasswordBody;
                    break;
                default:
                    // Any other failure is classed by HTTP status: 500 and above get the
                    // server-error text, anything lower, including 4xx, gets the generic text.
                    message = result.ResponseStatusCode >= HttpStatusCode.InternalServerError ? Texts.ApiServer_InternalServerError : Texts.ApiServer_GenericError;
                    break;
            }
            AddModelError(key, message);
        }

        /// <summary>
        /// Sorted by key, so insertion order does not change the text: {B:[x], A:[y,z]} gives
        /// "A:y|z\nB:x".
        /// </summary>
        private string Describe() => string.Join("\n", Errors.OrderBy(e => e.Key).Select(e => e.Key + ":" + string.Join("|", e.Value)));

        private void Notify()
        {
            if (cancel.IsCancellationRequested)
                return;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Errors)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsValid)));
            Validated?.Invoke(this, EventArgs.Empty);
        }

        private sealed class ValidationGroup : IDisposable
        {
            private Action end;

            public ValidationGroup(Action end)
            {
                this.end = end;
            }

            public void Dispose()
            {
                end?.Invoke();
                // Cleared, so a second Dispose does not decrement the group depth again.
                end = null;
            }
        }
    }
}

/*
 * Builds operators and subscription helpers on top of Observable<T>. Select, Where and First each
 * return a new Observable that subscribes to the source with the source's when-subscribed actions
 * held back, then fires them for the inner subscriber from its own when-subscribed hook. The
 * Subscribe overloads wrap plain or task-returning handlers in an ActionObserver, and async
 * failures go to the error callback. WhenSubscribed and WhenSubscribedAsync register a hook on the
 * given observable and return that same instance for chaining.
 */
using System;
using System.Threading.Tasks;

namespace Valvonix.Toolbox
{
    public static class GenericObservablesExtensions
    {
        public static Observable<TOut> Select<T, TOut>(this Observable<T> observable, Func<T, TOut> action)
        {
            // Every subscription to the returned observable shares this one variable. It stays
            // null until the subscribe callback below has run, and the hook at the end reads
            // whatever it last held.
            Subscriber<T> subscriber = null;
            var subject = new Observable<TOut>((outAction, onErrorAction) =>
            {
                // The cast assumes Observable's Subscribe returns a Subscriber<T>, and any other
                // IDisposable throws InvalidCastException. Passing false keeps the source's
                // when-subscribed actions from firing at this point.
                subscriber = (Subscriber<T>)observable.Subscribe(t =>
                {
                    outAction(action(t));
                }, onErrorAction,  false);
                return () =>
                {
                    subscriber.Dispose();
                };
            });
            // Fires the source's held-back when-subscribed actions, aimed at the inner subscriber
            // captured above.
            subject.AddWhenSubscribed(outSubscribedAction =>
            {
                observable.TriggerWhenSubscribedActions(subscriber);
            });
            return subject;
        }

        public static Observable<T> Where<T>(this Observable<T> observable, Func<T, bool> predicate)
        {
            Subscriber<T> subscriber = null;
            var subject = new Observable<T>((outAction, onErrorAction) =>
            {
                subscriber = (Subscriber<T>)observable.Subscribe(t =>
                {
                    if (predicate(t))
                        outAction(t);
                }, onErrorAction, false);
                return () =>
                {
                    subscriber.Dispose();
                };
            });
            subject.AddWhenSubscribed(outSubscribedAction =>
            {
                observable.TriggerWhenSubscribedActions(subscriber);
            });
            return subject;
        }

        public static IDisposable Subscribe<T>(this IObservable<T> observable, Action<T> action, Action<Exception> onErrorAction = null)
        {
            return observable.Subscribe(new ActionObserver<T>(action, onErrorAction));
        }

        /// <summary>
        /// A task-returning handler becomes a fire-and-forget Action through ReportingFailures.
        /// </summary>
        public static IDisposable Subscribe<T>(this IObservable<T> observable, Func<T, Task> action, Action<Exception> onErrorAction = null)
        {
            return observable.Subscribe(new ActionObserver<T>(ReportingFailures(action, onErrorAction), onErrorAction));
        }

        public static IDisposable Subscribe<T>(this Observable<T> observable, Action<T> action, Action<Exception> onErrorAction = null, bool triggerWhenSubscribedActions = true)
        {
            return observable.Subscribe(new ActionObserver<T>(action, onErrorAction), triggerWhenSubscribedActions);
        }

        public static IDisposable Subscribe<T>(this Observable<T> observable, Func<T, Task> action, Action<Exception> onErrorAction = null, bool triggerWhenSubscribedActions = true)
        {
            return observable.Subscribe(new ActionObserver<T>(ReportingFailures(action, onErrorAction), onErrorAction), triggerWhenSubscribedActions);
        }

        // an async handler's failure goes to the error action instead of a discarded task
        private static Action<T> ReportingFailures<T>(Func<T, Task> action, Action<Exception> onErrorAction)
        {
            // An async lambda converted to Action<T> returns at the first incomplete await, so the
            // observer does not wait for the handler to finish. With no error action, the
            // exception is swallowed.
            return async t => { try { await action(t); } catch (Exception e) { onErrorAction?.Invoke(e); } };
        }

        public static Observable<T> First<T>(this Observable<T> observable)
        {
            Subscriber<T> subscriber = null;
            Action<Exception> onErrorAction = null;
            // Subscribing to the result only records the error callback. The hook below makes the
            // real source subscription and reads onErrorAction, so this callback must run first.
            var subject = new Observable<T>((action, onError) =>
            {
                onErrorAction = onError;
                return () =>
                {
                    subscriber?.Dispose();
                    subscriber = null;
                };
            });

            subject.AddWhenSubscribed(action =>
            {
                // Only one live subscription is allowed at a time. Once the first value or a
                // dispose clears subscriber, a new one may be made.
                if (subscriber != null)
                    throw new Exception("This observable can not have more than one subscriber");
                subscriber = (Subscriber<T>)observable.Subscribe(obj =>
                {
                    // Disposing and clearing before calling action means that a value the source
                    // pushes again from inside action finds subscriber null and is ignored, so
                    // only the first value is delivered.
                    var current = subscriber;
                    if (current != null)
                    {
                        current.Dispose();
                        subscriber = null;
                        action(obj);
                    }
                }, onErrorAction, false);
                observable.TriggerWhenSubscribedActions(subscriber);
            });

            return subject;
        }

        /// <summary>
        /// Registers the hook on the observable itself and returns it, so the original instance is
        /// changed rather than a copy.
        /// </summary>
        public static Observable<T> WhenSubscribed<T>(this Observable<T> observable, Action<Action<T>> action)
        {
            observable.AddWhenSubscribed(action);
            return observable;
        }
        public static Observable<T> WhenSubscribedAsync<T>(this Observable<T> observable, Func<Action<T>, Action<Exception>, Task> action)
        {
            observable.AddWhenSubscribed(action);
            return observable;
        }
    }
}

// Stand-in for MvvmCross 6.1 (MvvmCross.Plugin and its messenger plugin), written from this repository's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Base;

namespace MvvmCross.Plugin
{
    public interface IMvxPluginManager
    {
    }
}

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        public object Sender { get; }

        /// <summary>
        /// A null sender is accepted in this stub, whereas MvvmCross throws ArgumentNullException
        /// for it.
        /// </summary>
        protected MvxMessage(object sender)
        {
            Sender = sender;
        }
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    // Holds the subscription's delivery strongly: the subscription lives as long as its token, until disposed.
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action unsubscribe;

        internal MvxSubscriptionToken(Action unsubscribe)
        {
            this.unsubscribe = unsubscribe;
        }

        public void Dispose()
        {
            unsubscribe();
        }
    }

    // Delivers a message to the subscribers of exactly its published type, on the publisher's thread
    // (or through the main-thread dispatcher for SubscribeOnMainThread); holds each delivery weakly.
    public class MvxMessengerHub : MvxMainThreadDispatchingObject, IMvxMessenger
    {
        private readonly Dictionary<Type, List<WeakReference<Action<object>>>> subscriptions = new Dictionary<Type, List<WeakReference<Action<object>>>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
        {
            return Add(typeof(TMessage), message => deliveryAction((TMessage)message));
        }

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
        {
            return Add(typeof(TMessage), message => InvokeOnMainThread(() => deliveryAction((TMessage)message)));
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            List<Action<object>> deliveries;
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue(typeof(TMessage), out var list))
                    return;
                list.RemoveAll(r => !r.TryGetTarget(out _));
                deliveries = list.Select(r => r.TryGetTarget(out var d) ? d : null).Where(d => d != null).ToList();
            }
            foreach (var deliver in deliveries)
                deliver(message);
        }

        private MvxSubscriptionToken Add(Type messageType, Action<object> deliver)
        {
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue(messageType, out var list))
                    subscriptions[messageType] = list = new List<WeakReference<Action<object>>>();
                list.Add(new WeakReference<Action<object>>(deliver));
            }
            return new MvxSubscriptionToken(() =>
            {
                lock (subscriptions)
                    subscriptions[messageType].RemoveAll(r => r.TryGetTarget(out var d) && d == deliver);
            });
        }
    }
}

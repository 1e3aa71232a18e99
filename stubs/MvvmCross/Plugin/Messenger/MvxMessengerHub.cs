// Stand-in for MvvmCross's messenger. Messages go to the subscribers of exactly their published type,
// on the publishing thread (the main thread is the calling thread here). A weak subscription ends
// when its token is collected.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MvvmCross.Plugin.Messenger
{
    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly List<(Type MessageType, object Action)> _subscriptions = new List<(Type, object)>();

        /// <summary>
        /// The tag is dropped here, unlike MvvmCross, which keeps it on the subscription for its
        /// tag queries such as HasSubscriptionsForTag.
        /// </summary>
        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage
        {
            var subscription = (typeof(TMessage), reference == MvxReference.Weak ? new WeakReference<Action<TMessage>>(deliveryAction) : (object)deliveryAction);
            lock (_subscriptions)
                _subscriptions.Add(subscription);
            return new MvxSubscriptionToken(() => { lock (_subscriptions) _subscriptions.Remove(subscription); }, deliveryAction);
        }

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage => Subscribe(deliveryAction, reference, tag);

        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage => subscriptionToken?.Dispose();

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            List<Action<TMessage>> deliveries;
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.Action is WeakReference<Action<TMessage>> weak && !weak.TryGetTarget(out _));
                deliveries = _subscriptions.Where(s => s.MessageType == typeof(TMessage))
                    .Select(s => s.Action is WeakReference<Action<TMessage>> weak ? (weak.TryGetTarget(out var action) ? action : null) : (Action<TMessage>)s.Action)
                    .Where(action => action != null).ToList();
            }
            deliveries.ForEach(action => action(message));
        }
    }
}

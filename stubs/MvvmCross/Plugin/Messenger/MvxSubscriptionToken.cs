// Stand-in for MvvmCross's subscription token. It holds the delivery action, so a weak subscription
// lasts as long as its token does; disposing it unsubscribes.
using System;

namespace MvvmCross.Plugin.Messenger
{
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action _unsubscribe;
        private readonly object _deliveryAction;

        public MvxSubscriptionToken(Action unsubscribe, object deliveryAction)
        {
            _unsubscribe = unsubscribe;
            _deliveryAction = deliveryAction;
        }

        public void Dispose() => _unsubscribe();
    }
}

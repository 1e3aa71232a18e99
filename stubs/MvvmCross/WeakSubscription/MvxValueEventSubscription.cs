// Stand-in for MvvmCross's subscription to an interaction; disposing it unsubscribes. It holds the
// handler's target only weakly, so a view is not kept alive by its view model's interaction.
using System;
using System.Reflection;
using MvvmCross.Base;
using MvvmCross.ViewModels;

namespace MvvmCross.WeakSubscription
{
    public sealed class MvxValueEventSubscription<T> : IDisposable
    {
        private readonly IMvxInteraction<T> _source;
        private readonly WeakReference _target;
        private readonly MethodInfo _method;

        public MvxValueEventSubscription(IMvxInteraction<T> source, EventHandler<MvxValueEventArgs<T>> handler)
        {
            _source = source;
            _target = new WeakReference(handler.Target);
            _method = handler.Method;
            _source.Requested += OnRequested;
        }

        public void Dispose() => _source.Requested -= OnRequested;

        private void OnRequested(object sender, MvxValueEventArgs<T> e)
        {
            var target = _target.Target;
            if (target == null)
                Dispose();
            else
                _method.Invoke(target, new[] { sender, e });
        }
    }

    public static class MvxWeakSubscriptionExtensions
    {
        public static MvxValueEventSubscription<T> WeakSubscribe<T>(this IMvxInteraction<T> interaction, EventHandler<MvxValueEventArgs<T>> handler) =>
            new MvxValueEventSubscription<T>(interaction, handler);
    }
}

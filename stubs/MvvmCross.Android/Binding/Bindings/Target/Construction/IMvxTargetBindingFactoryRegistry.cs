// Stands in for MvvmCross's Android platform: where target bindings are registered by view type and
// property name, and made for a view.
using System;

namespace MvvmCross.Binding.Bindings.Target.Construction
{
    public interface IMvxTargetBindingFactoryRegistry
    {
        void RegisterCustomBindingFactory<TView>(string targetName, Func<TView, IMvxTargetBinding> creator) where TView : class;
        void RegisterPropertyInfoBindingFactory(Type bindingType, Type targetType, string targetName);
        bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding);
    }
}

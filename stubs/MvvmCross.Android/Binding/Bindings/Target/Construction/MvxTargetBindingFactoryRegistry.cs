// Stands in for MvvmCross's Android platform: the target binding registry. The latest registration
// for the view's type (or a base type) and the property name wins; with none, a property of that
// name is set by reflection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MvvmCross.Binding.Bindings.Target.Construction
{
    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        private readonly List<(Type ViewType, string Name, Func<object, IMvxTargetBinding> Create)> _factories =
            new List<(Type, string, Func<object, IMvxTargetBinding>)>();

        public void RegisterCustomBindingFactory<TView>(string targetName, Func<TView, IMvxTargetBinding> creator) where TView : class =>
            _factories.Add((typeof(TView), targetName, target => creator((TView)target)));

        public void RegisterPropertyInfoBindingFactory(Type bindingType, Type targetType, string targetName) =>
            _factories.Add((targetType, targetName,
                target => (IMvxTargetBinding)Activator.CreateInstance(bindingType, target, targetType.GetProperty(targetName))));

        public bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding)
        {
            var factory = _factories.LastOrDefault(f => f.Name == targetName && f.ViewType.IsInstanceOfType(target));
            var property = target.GetType().GetProperty(targetName);
            binding = factory.Create != null ? factory.Create(target)
                : property?.CanWrite == true ? new MvxPropertyInfoTargetBinding(target, property) : null;
            return binding != null;
        }
    }
}

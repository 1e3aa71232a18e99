// Stands in for MvvmCross's Android platform: a set of bindings made in code; Apply binds each one to
// the owner's data context.
using System.Collections.Generic;

namespace MvvmCross.Binding.BindingContext
{
    public class MvxFluentBindingDescriptionSet<TOwner, TSource> where TOwner : class, IMvxBindingContextOwner
    {
        private readonly TOwner _owner;
        private readonly List<IMvxApplicableTo> _descriptions = new List<IMvxApplicableTo>();

        public MvxFluentBindingDescriptionSet(TOwner owner)
        {
            _owner = owner;
        }

        public MvxFluentBindingDescription<TTarget, TSource> Bind<TTarget>(TTarget target) where TTarget : class
        {
            var description = new MvxFluentBindingDescription<TTarget, TSource>(target);
            _descriptions.Add(description);
            return description;
        }

        public void Apply() => _descriptions.ForEach(description => description.ApplyTo(_owner.BindingContext?.DataContext));
    }

    public interface IMvxApplicableTo
    {
        void ApplyTo(object source);
    }
}

/*
 * Binds a decimal? property of an EditQuantity view by reflection; the event-aware base class also
 * listens to the view so that its changes can flow back.
 */
using System;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using NormeTix.Droid.CustomViews;

namespace NormeTix.Droid.Binding
{
    public class EditQuantityValueBinding : MvxWithEventPropertyInfoTargetBinding
    {
        public EditQuantityValueBinding(EditQuantity target, System.Reflection.PropertyInfo targetPropertyInfo) : base(target, targetPropertyInfo: targetPropertyInfo)
        {
        }

        public override Type TargetType => typeof(decimal?);
    }
}

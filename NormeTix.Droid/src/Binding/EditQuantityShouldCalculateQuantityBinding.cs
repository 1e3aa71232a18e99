/*
 * Binds a property of an EditQuantity view, named by the given PropertyInfo, one-way from the view
 * model; the base class writes it by reflection.
 */
using System.Reflection;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using NormeTix.Droid.CustomViews;

namespace NormeTix.Droid.Binding
{
    public class EditQuantityShouldCalculateQuantityBinding : MvxPropertyInfoTargetBinding<EditQuantity>
    {
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public EditQuantityShouldCalculateQuantityBinding(object target, PropertyInfo targetPropertyInfo) : base(target, targetPropertyInfo)
        {
        }
    }
}

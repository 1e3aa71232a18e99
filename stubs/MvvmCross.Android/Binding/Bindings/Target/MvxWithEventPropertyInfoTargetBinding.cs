// Stands in for MvvmCross's Android platform: a two-way property binding whose view raises
// "<Property>Changed" events.
using System.Reflection;

namespace MvvmCross.Binding.Bindings.Target
{
    public class MvxWithEventPropertyInfoTargetBinding : MvxPropertyInfoTargetBinding
    {
        public MvxWithEventPropertyInfoTargetBinding(object target, PropertyInfo targetPropertyInfo) : base(target, targetPropertyInfo)
        {
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;
    }
}

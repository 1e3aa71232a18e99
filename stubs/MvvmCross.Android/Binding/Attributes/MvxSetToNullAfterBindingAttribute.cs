// Stands in for MvvmCross's Android platform: marks a view property that bindings clear when they end.
using System;

namespace MvvmCross.Binding.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class MvxSetToNullAfterBindingAttribute : Attribute
    {
    }
}

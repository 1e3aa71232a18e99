// Stands in for MvvmCross's Android platform: the binding modes a target binding asks for.
namespace MvvmCross.Binding
{
    public enum MvxBindingMode
    {
        TwoWay,
        OneWay
    }
}

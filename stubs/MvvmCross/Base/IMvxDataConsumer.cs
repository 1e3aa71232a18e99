// Stand-in for MvvmCross's holder of a data context, which bound views implement.
namespace MvvmCross.Base
{
    public interface IMvxDataConsumer
    {
        object DataContext { get; set; }
    }
}

// Stand-in for MvvmCross's hook by which a view picks its presentation for one request.
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters
{
    public interface IMvxOverridePresentationAttribute
    {
        MvxBasePresentationAttribute PresentationAttribute(MvxViewModelRequest request);
    }
}

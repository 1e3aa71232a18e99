// Stand-in for MvvmCross's JSON converter interface; MvvmCross.Plugin.Json.MvxJsonConverter implements it.
namespace MvvmCross.Base
{
    public interface IMvxJsonConverter : IMvxTextSerializer
    {
    }
}

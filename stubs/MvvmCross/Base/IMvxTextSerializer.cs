// Stand-in for MvvmCross's text serializer interface.
namespace MvvmCross.Base
{
    public interface IMvxTextSerializer
    {
        T DeserializeObject<T>(string inputText);
        string SerializeObject(object toSerialise);
    }
}

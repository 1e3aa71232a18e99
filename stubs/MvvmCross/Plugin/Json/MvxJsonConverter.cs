// Stand-in for MvvmCross's JSON plugin: hands the work on to Newtonsoft.Json.
using MvvmCross.Base;
using Newtonsoft.Json;

namespace MvvmCross.Plugin.Json
{
    public class MvxJsonConverter : IMvxJsonConverter
    {
        public T DeserializeObject<T>(string inputText) => JsonConvert.DeserializeObject<T>(inputText);

        public string SerializeObject(object toSerialise) => JsonConvert.SerializeObject(toSerialise);
    }
}

// Stand-in for MvvmCross's saved-state bundle: string values by key.
using System.Collections.Generic;

namespace MvvmCross.ViewModels
{
    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
    }

    public class MvxBundle : IMvxBundle
    {
        public IDictionary<string, string> Data { get; } = new Dictionary<string, string>();
    }
}

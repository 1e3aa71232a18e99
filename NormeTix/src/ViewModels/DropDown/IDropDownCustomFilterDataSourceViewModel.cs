using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.ViewModels.DropDown
{
    /// <summary>
    /// Loads a drop-down's items with the filters its filter views apply.
    /// </summary>
    public interface IDropDownCustomFilterDataSourceViewModel<TKey, T, TFilter>
    {
        bool TooManyItems { get; set; }
        Task<OrderedDictionary<TKey, T>> FilterList(List<Action<TFilter>> filters);
    }
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.ViewModels.DropDown
{
    /// <summary>
    /// Narrows a drop-down's source list to the items it shows.
    /// </summary>
    public interface IDropDownCustomFilterViewModel<TKey, T>
    {
        List<T> SourceList { get; set; }
        OrderedDictionary<TKey, T> FilteredList { get; set; }
        Task<OrderedDictionary<TKey, T>> FilterList();
    }

    /// <summary>
    /// A drop-down filter that can also narrow the query of the drop-down's data source.
    /// </summary>
    public interface IDropDownCustomFilterViewModel<TKey, T, TFilter> : IDropDownCustomFilterViewModel<TKey, T>
    {
        Action<TFilter> ApplyFilter { get; set; }
        bool ReloadOnChange { get; set; }
    }
}

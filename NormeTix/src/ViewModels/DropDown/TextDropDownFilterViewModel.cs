/*
 * Filters an in-memory SourceList by the current Text, matching each item's ToString() as a prefix
 * or substring, and rebuilds FilteredList keyed by the supplied identifier function. The subclass
 * with a filter type adds ApplyFilter and ReloadOnChange properties and reuses the same text
 * matching.
 */
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.ViewModels.DropDown
{
    ////This is like AssetProximityDropDownFilterViewModel without its filters 
    public class TextDropDownFilterViewModel<TKey, T> : MvxViewModel, IDropDownCustomFilterViewModel<TKey, T>
    {
        protected string _text;
        protected Func<T, TKey> _getIdentifierForObject { get; set; }

        public TextDropDownFilterViewModel(Func<T, TKey> getIdentifierForObject)
        {
            _getIdentifierForObject = getIdentifierForObject;
        }

        public async Task<OrderedDictionary<TKey, T>> FilterList()
        {
            // A new dictionary is built on every call, keyed by calling the identifier function on
            // each item.
            FilteredList = new OrderedDictionary<TKey, T>(t => _getIdentifierForObject(t));

            List<T> filtered;

            // Null or empty text keeps every item. A null SourceList leaves FilteredList empty
            // rather than null.
            if (string.IsNullOrEmpty(_text))
            {
                filtered = SourceList?.ToList();
            }
            else if (!AnywhereInString)
            {
                // With AnywhereInString off, matching is an ordinal, case-sensitive prefix test
                // whatever CaseSensitive says: "Ro" matches "Road 1" but not "road 1".
                filtered = SourceList?.AsParallel().AsOrdered().Where(item => item.ToString().StartsWith(_text, StringComparison.Ordinal)).ToList();
            }
            else if (!CaseSensitive)
            {
                // Uses the current culture's comparison ignoring case, so "oad" matches "ROAD 5".
                // AsOrdered keeps the source order despite the parallel evaluation.
                filtered = SourceList?.AsParallel().AsOrdered().Where(item => CultureInfo.CurrentCulture.CompareInfo.IndexOf(item.ToString(), _text, CompareOptions.IgnoreCase) >= 0).ToList();
            }
            else
            {
                // string.Contains here is ordinal and case-sensitive.
                filtered = SourceList?.AsParallel().AsOrdered().Where(item => item.ToString().Contains(_text)).ToList();
            }

            filtered?.ForEach(t => FilteredList.Add(t));

            return FilteredList;
        }

        //The option to specify if the string typed in is anywhere in the string, true by default
        public bool AnywhereInString { get; set; } = true;

        public bool CaseSensitive { get; set; }

        public List<T> SourceList { get; set; } 
        
        /// <summary>
        /// Setting Text only stores it and raises a change; FilterList must be called again to
        /// refresh FilteredList.
        /// </summary>
        public string Text { get => _text; set => SetProperty(ref _text, value); }

        public OrderedDictionary<TKey, T> FilteredList { get; set; }
    }

    //This is like TextDropDownFilterViewModel, however its filters are passed in (or alternatively extended to include them)
    public class TextDropDownFilterViewModel<TKey, T, TFilter> : TextDropDownFilterViewModel<TKey, T>, IDropDownCustomFilterViewModel<TKey, T, TFilter>
    {
        public TextDropDownFilterViewModel(Func<T, TKey> getIdentifierForObject) : base(getIdentifierForObject)
        {

        }

        /// <summary>
        /// Hides the base FilterList and only forwards to it, so calls through either type run the
        /// same text filter.
        /// </summary>
        public new async Task<OrderedDictionary<TKey, T>> FilterList()
        {
            return await base.FilterList();
        }

        public Action<TFilter> ApplyFilter { get; set; }
        public bool ReloadOnChange { get; set; } = false;
    }
}

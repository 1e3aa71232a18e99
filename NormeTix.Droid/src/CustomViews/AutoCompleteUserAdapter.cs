/*
 * Supplies recent users to an autocomplete view and filters them by email. The adapter keeps the
 * list it was built with, and each filter reads its candidates from that list. Android runs
 * PerformFiltering off the UI thread to collect matches into a Java list; PublishResults then
 * clears the adapter, adds the matches back one by one and tells it to redraw.
 */
using Android.Content;
using Android.Widget;
using NormeTix.Droid.Views;
using Java.Lang;
using Java.Util;
using System.Collections.Generic;
using System.Linq;

namespace NormeTix.Droid.CustomViews
{
    public class AutoCompleteUserAdapter : ArrayAdapter<RecentUser>
    {
        IList<RecentUser> _userList;

        public AutoCompleteUserAdapter(Context context, int textViewResourceId, IList<RecentUser> userList) :
    base(context, textViewResourceId, userList)
        {
            _userList = userList;
        }

        /// <summary>
        /// A new filter is created on every access, and each one reads the same stored list.
        /// </summary>
        public override Filter Filter
        {
            get { return new UserFilter(_userList, this); }
        }

        class UserFilter : Filter
        {
            IList<RecentUser> _fullUserList;
            AutoCompleteUserAdapter _adapter;

            public UserFilter(IList<RecentUser> fullUserList, AutoCompleteUserAdapter adapter)
            {
                _fullUserList = fullUserList;
                _adapter = adapter;
            }

            protected override FilterResults PerformFiltering(ICharSequence constraint)
            {
                ArrayList suggestions = new ArrayList();
                FilterResults results = new FilterResults();
                // A null or empty constraint returns every user, so the full list can appear
                // before anything is typed.
                if (constraint == null || constraint.Length() == 0)
                {
                    _fullUserList.ToList().ForEach(user => suggestions.Add(user));
                }
                else
                {
                    // Matching uses string Contains, which is case-sensitive and ordinal: typing
                    // "ann" matches an email containing "ann" but not one containing only "Ann".
                    _fullUserList.Where(u => u.Email.Contains(constraint.ToString())).ToList().ForEach(user => suggestions.Add(user));
                }
                results.Values = suggestions;
                // Count is set from the Java list's size so the framework sees how many matches
                // were found.
                results.Count = suggestions.Size();
                return results;
            }

            protected override void PublishResults(ICharSequence constraint, FilterResults results)
            {
                // The adapter is emptied first so that only the current matches remain before it
                // is told to redraw.
                _adapter.Clear();
                foreach (var user in ((ArrayList)results.Values).ToEnumerable())
                {
                    _adapter.Add(user as RecentUser);
                }
                _adapter.NotifyDataSetChanged();
            }
        }
    }
}

/*
 * List view whose rows each contain a check box; when a box changes, it raises ItemChecked with
 * the view model of that row. The row's position is worked out when the event fires, by adding the
 * first visible position to the child's index in the list, and the matching entry is then looked
 * up in ItemsSource.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using NormeTix.ViewModels;
using MvvmCross.Platforms.Android.Binding.Views;
using System;

namespace NormeTix.Droid.CustomViews
{
    public class CheckableListView : MvxListView
    {
        public event EventHandler<CheckableListViewCheckedEventArgs> ItemChecked;

        public CheckableListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override void OnViewAdded(View child)
        {
            base.OnViewAdded(child);

            var checkBox = child.FindViewById<CheckBox>(Resource.Id.task_new_list_item_check);
            // The position is recomputed inside the handler, not when the child is added, because
            // scrolling moves rows and changes FirstVisiblePosition.
            checkBox.CheckedChange += (sender, e) =>
            {
                var index = FirstVisiblePosition + IndexOfChild(child);

                ICheckableViewModel item = null;
                int i = 0;
                // Every entry is counted, checkable or not, so i matches adapter positions. If the
                // entry at that index is not an ICheckableViewModel, or the index is past the end,
                // Item is null.
                foreach (var listItem in ItemsSource)
                {
                    if (listItem is ICheckableViewModel model
                        && index == i)
                    {
                        item = model;
                    }

                    i++;
                }

                ItemChecked?.Invoke(this, new CheckableListViewCheckedEventArgs()
                {
                    Item = item
                });
            };
        }
    }

    public class CheckableListViewCheckedEventArgs
    {
        public ICheckableViewModel Item { get; set; }
    }
}

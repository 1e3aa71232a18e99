/*
 * Extends the MvvmCross recycler adapter so that listeners learn when the row at the final
 * position is bound, after the base adapter has bound it. The event carries no data. It is raised
 * on every bind of that position, so scrolling away and back raises it again.
 */
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using System;
using System.Collections.Generic;

namespace NormeTix.Droid.CustomViews
{
    public class MvxRecyclerAdapterWithEvents<T> : MvxRecyclerAdapter
    {
        public event EventHandler<EndOfListEventArgs> EndOfList;

        public MvxRecyclerAdapterWithEvents(IMvxAndroidBindingContext context) : base(context)
        {
        }

        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);

            // Fires when the last item is bound; works for any ItemsSource the adapter can count.
            if (position == ItemCount - 1)
                EndOfList?.Invoke(this, new EndOfListEventArgs());
        }

        public class EndOfListEventArgs
        {
        }
    }
}

/*
 * Recycler adapter that raises LoadOnScroll for a row once it has stayed bound at the same
 * position for half a second, so a handler can load content such as thumbnails only for rows the
 * user stops on rather than for every row scrolled past.
 */
using AndroidX.RecyclerView.Widget;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using System;
using System.Threading.Tasks;

namespace NormeTix.Droid.CustomViews
{
    public class RecyclerWithAsyncLoadAdapter<T> : MvxRecyclerAdapterWithEvents<T>
    {
        public RecyclerWithAsyncLoadAdapter(IMvxAndroidBindingContext bindingContext) : base(bindingContext)
        {
        }

        public event EventHandler<DownloadThumbnailForListEventArgs> LoadOnScroll;

        private async Task PerformLoad(RecyclerView.ViewHolder holder, int position)
        {
            // hardcoded limit on images at 500 ms
            await Task.Delay(500);

            // If the holder has been rebound to another row during the delay, LayoutPosition no
            // longer matches and no event is raised.
            if (holder.LayoutPosition == position)
            {
                if (LoadOnScroll is EventHandler<DownloadThumbnailForListEventArgs> subscribers)
                {
                    subscribers(this, new DownloadThumbnailForListEventArgs()
                    {
                        Index = position
                    });
                }
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The load is started without being awaited, so binding does not wait for the delay.
            PerformLoad(holder, position).DoNotAwait();

            base.OnBindViewHolder(holder, position);
        }
    }
}

/*
 * View holder that caches child views by resource id. RegisterView finds a view once and stores
 * it, and GetView returns the stored view on later binds without searching the view tree again.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace PrileFen.App.Android.Common.Recycling
{
    public class RecyclerViewHolder : RecyclerView.ViewHolder
    {
        private IDictionary<int, View> registeredViews = new Dictionary<int, View>();

        public RecyclerViewHolder(View itemView) : base(itemView)
        { }

        public T RegisterView<T>(int viewResource) where T : View
        {
            // The lookup result is stored even when it is null. Registering the same id again
            // overwrites the earlier entry.
            var view = ItemView.FindViewById<T>(viewResource);
            registeredViews[viewResource] = view;
            return view;
        }

        public T GetView<T>(int viewResource) where T : View
        {
            // Throws KeyNotFoundException for an id that was never registered. Returns null if the
            // stored view is not a T.
            return registeredViews[viewResource] as T;
        }

        protected override void Dispose(bool disposing)
        {
            if (registeredViews != null)
            {
                // Each cached view is disposed, then the cache is dropped. The null check keeps a
                // repeated Dispose from touching it again.
                foreach (var view in registeredViews.Values.ToList())
                {
                    view?.Dispose();
                }

                registeredViews = null;
            }

            base.Dispose(disposing);
        }
    }
}

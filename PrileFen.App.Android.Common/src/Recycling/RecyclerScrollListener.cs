/*
 * Scroll listener that calls one parameterless handler on every OnScrolled callback. It drops dx
 * and dy, so the handler has to read any scroll position it needs from the RecyclerView itself.
 */
using System;
using Android.Content;
using AndroidX.RecyclerView.Widget;

namespace PrileFen.App.Android.Common.Recycling
{
    public class RecyclerScrollListener : RecyclerView.OnScrollListener
    {
        public RecyclerScrollListener(Action handler)
        {
            Handler = handler;
        }

        public Action Handler { get; private set; }

        public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            Handler();
        }
    }
}

/*
 * Item decoration that adds spacing per adapter position. Without centring, each axis puts the
 * whole space after the item, on the right or at the bottom. With centring, it splits the space in
 * half on both sides.
 */
using System;
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace PrileFen.App.Android.Common.Recycling
{
    public class SpaceItemDecoration : RecyclerView.ItemDecoration
    {
        public bool CenterHorizontally { get; set; }
        public Func<int, int>? HorizontalSpaceProvider { get; set; }
        
        public bool CenterVertically { get; set; }
        public Func<int, int>? VerticalSpaceProvider { get; set; }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            if (!CenterHorizontally)
            {
                // With no provider, the offset is 0.
                outRect.Right = HorizontalSpaceProvider == null ? 0 : HorizontalSpaceProvider(parent.GetChildAdapterPosition(view));
            }
            else
            {
                // Integer halving drops an odd pixel. For example, a space of 15 gives 7 on the
                // left and 7 on the right.
                var hSpace = HorizontalSpaceProvider == null ? 0 : HorizontalSpaceProvider(parent.GetChildAdapterPosition(view));
                outRect.Left = hSpace / 2;
                outRect.Right = hSpace / 2;
            }

            if (!CenterVertically)
            {
                outRect.Bottom = VerticalSpaceProvider == null ? 0 : VerticalSpaceProvider(parent.GetChildAdapterPosition(view));
            }
            else
            {
                // Split the same way as the horizontal space: 15 becomes 7 at the top and 7 at the
                // bottom.
                var vSpace = VerticalSpaceProvider == null ? 0 : VerticalSpaceProvider(parent.GetChildAdapterPosition(view));
                outRect.Top = vSpace / 2;
                outRect.Bottom = vSpace / 2;
            }
        }
    }
}

/*
 * Clips its children to a rectangle with 4 dp rounded corners, through
 * RoundedCornersOutlineProvider and outline clipping.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using PrileFen.App.Android.Common.Application;

namespace PrileFen.App.Android.Common.Views
{
	public class CardView : FrameLayout
	{
		public CardView(Context context) : base(context)
		{
			Inflate();
		}

		public CardView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Inflate();
		}

		public CardView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			Inflate();
		}

		private void Inflate()
		{
			// Setting the outline alone does not clip. ClipToOutline on the next line is what
			// trims the children to the rounded shape.
			OutlineProvider = new RoundedCornersOutlineProvider((int)Resources.DisplayMetrics.DpToPx(4d));
			ClipToOutline = true;
		}
	}
}

/*
 * Clips its children to a round shape that follows the view's width.
 */
using Android.Content;
using Android.Util;
using Android.Widget;

namespace PrileFen.App.Android.Common.Views
{
	public class CircleView : FrameLayout
	{
		public CircleView(Context context) : base(context)
		{
			Inflate();
		}

		public CircleView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Inflate();
		}

		public CircleView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			Inflate();
		}

		private void Inflate()
		{
			// A radius of -1 tells RoundedCornersOutlineProvider to use half the width, so a
			// square view is clipped to a circle.
			OutlineProvider = new RoundedCornersOutlineProvider(-1);
			ClipToOutline = true;
		}
	}
}

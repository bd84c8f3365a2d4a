using Android.Graphics;
using Android.Views;

namespace PrileFen.App.Android.Common.Views
{
	public class RoundedCornersOutlineProvider : ViewOutlineProvider
	{
		private readonly int cornerRadius;

		public RoundedCornersOutlineProvider(int cornerRadius)
		{
			this.cornerRadius = cornerRadius;
		}

		public override void GetOutline(View view, Outline outline)
		{
			outline.SetRoundRect(0, 0, view.Width, view.Height, cornerRadius == -1 ? ((float)view.Width) / 2f : cornerRadius);
			outline.Alpha = 1f;
		}
	}
}

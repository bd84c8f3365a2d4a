/*
 * Lays out a row of hand icons whose raised fingers add up to an age. Setting Age rebuilds the row
 * each time: one icon per started block of five years, each showing up to five fingers. -1 means
 * no age and leaves the row empty.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Widget;
using PrileFen.App.Android.Common.Application;

namespace PrileFen.App.Android.Common.Views
{
	public class AgeRecommendationView : LinearLayout
	{
		public AgeRecommendationView(Context context) : base(context)
		{
			Inflate();
		}

		public AgeRecommendationView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Inflate();
		}

		public AgeRecommendationView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			Inflate();
		}

		private int age = -1;

		private void Inflate()
		{
			Orientation = Orientation.Horizontal;
		}

		/// <summary>
		/// Maps a finger count to its icon. The default branch covers 1. Age only ever passes 1 to
		/// 5, because age - i is always positive here and is capped at 5.
		/// </summary>
		private int GetHandResource(int fingers)
		{
			switch (fingers)
			{
				case 5:
					return Resource.Drawable.icon_hand_5;
				case 4:
					return Resource.Drawable.icon_hand_4;
				case 3:
					return Resource.Drawable.icon_hand_3;
				case 2:
					return Resource.Drawable.icon_hand_2;
				default:
					return Resource.Drawable.icon_hand_1;
			}
		}

		public int Age
		{
			get => age;
			set
			{
				if (age == value)
				{
					return;
				}
				age = value;
				RemoveAllViews();
				if (age == -1)
				{
					return;
				}
				// For age 12, i=0 gives 5 fingers, i=5 gives 5 mirrored fingers and i=10 gives 2
				// with no right margin, then i=15 breaks. Age 0 adds nothing, and past 100 the row
				// stops at 21 icons. Every odd block of five is mirrored so hands alternate left
				// and right.
				for (int i = 0; i <= 100; i += 5)
				{
					if (age <= i)
					{
						break;
					}

					ImageView imageView = new ImageView(Context)
					{
						LayoutParameters = new LayoutParams((int)Resources.DisplayMetrics.DpToPx(20d), (int)Resources.DisplayMetrics.DpToPx(20d))
						{
							RightMargin = (age > i + 5) ? (int)Resources.DisplayMetrics.DpToPx(2d) : 0
						}
					};
					AddView(imageView);
					imageView.SetScaleType(ImageView.ScaleType.CenterInside);
					imageView.SetImageDrawable(Context.GetDrawable(GetHandResource(Math.Min(age - i, 5))));
					if (i % 10 != 0)
					{
						imageView.ScaleX = -1f;
                    }
				}
			}
		}
	}
}

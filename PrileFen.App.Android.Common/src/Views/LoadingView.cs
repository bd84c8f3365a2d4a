/*
 * Overlays a loading state on arbitrary child content. Children added to this view are redirected
 * into an inner content layout. While loading, that content fades out, an optional darkening layer
 * fades in, and a circular progress indicator appears, either at once or after
 * ProgressIndicatorDelay. isLoading is shared between the UI thread and the delayed background
 * task, which checks it before revealing the indicator.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Google.Android.Material.ProgressIndicator;
using System;
using System.Linq;
using System.Threading.Tasks;
using PrileFen.App.Android.Common.Application;

namespace PrileFen.App.Android.Common.Views
{
	public class LoadingView : FrameLayout
	{
		private FrameLayout? contentLayout;
		private View? darkenBackgroundView;
		private CircularProgressIndicator? progressIndicator;

		private bool isLoading = false;
		private bool isSmallProgressIndicator = false;

		/// <summary>
		/// Zero shows the indicator immediately. TimeSpan.MaxValue hides it for good by setting it
		/// Gone. Any value in between reveals it only if loading lasts that long.
		/// </summary>
		private TimeSpan progressIndicatorDelay = TimeSpan.Zero;

		public LoadingView(Context context) : base(context)
		{
			Inflate();
		}

		public LoadingView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Inflate();
		}

		public LoadingView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			Inflate();
		}

		private void Inflate()
		{
			Inflate(Context, Resource.Layout.view_loading, this);
			contentLayout = FindViewById<FrameLayout>(Resource.Id.constraint_layout_content);
			progressIndicator = FindViewById<CircularProgressIndicator>(Resource.Id.progress_indicator);
			darkenBackgroundView = FindViewById<View>(Resource.Id.view_darken_background);

			progressIndicator.SetIndicatorColor(new int[] { Resources.GetColor(Resource.Color.loading_view_indicator) });
		}

		/// <summary>
		/// Repeated calls with the current state return early, so animations are not restarted.
		/// Each animation is cancelled before a new one starts, so quick toggles never leave two
		/// fades fighting over one alpha.
		/// </summary>
		public void SetIsLoading(bool value, bool animated = true)
		{
			if (isLoading == value)
			{
				return;
			}

			if (value)
			{
				isLoading = true;
				if (animated)
				{
					contentLayout.Animate().Cancel();
					contentLayout.Animate()
						.SetDuration(100)
						.Alpha(0f);
					if (DarkenBackground)
					{
						darkenBackgroundView.Animate().Cancel();
						darkenBackgroundView.Animate()
							.SetDuration(100)
							.Alpha(0.75f);
					}
					if (ProgressIndicatorDelay == TimeSpan.Zero)
					{
						progressIndicator.Animate().Cancel();
						progressIndicator.Animate()
							.SetDuration(100)
							.Alpha(1f);
					}
				}
				else
				{
					contentLayout.Alpha = 0f;
					if (DarkenBackground)
					{
						darkenBackgroundView.Alpha = 0.75f;
					}
					if (ProgressIndicatorDelay == TimeSpan.Zero)
					{
						progressIndicator.Alpha = 1f;
					}
				}
				// The wait runs on the thread pool and Post moves the alpha change back to the UI
				// thread. A long delay therefore never blocks the UI.
				if (ProgressIndicatorDelay != TimeSpan.Zero && ProgressIndicatorDelay < TimeSpan.MaxValue)
				{
					Task.Run(async () =>
					{
						await Task.Delay(ProgressIndicatorDelay);
						// Re-checks isLoading so the indicator does not appear when loading ended
						// during the delay. With a 1 s delay and SetIsLoading(false) after 0.5 s,
						// nothing is shown.
						if (isLoading)
						{
							Post(() =>
							{
								if (animated)
								{
									progressIndicator.Animate().Cancel();
									progressIndicator.Animate()
										.SetDuration(100)
										.Alpha(1f);
								}
								else
								{
									progressIndicator.Alpha = 1f;
								}
							});
						}
					});
				}
			}
			else
			{
				isLoading = false;
				// Content fades back in over 300 ms while the overlay parts disappear in 100 ms,
				// so the content is never hidden behind a fading overlay.
				if (animated)
				{
					contentLayout.Animate().Cancel();
					contentLayout.Animate()
						.SetDuration(300)
						.Alpha(1f);
					if (DarkenBackground)
					{
						darkenBackgroundView.Animate().Cancel();
						darkenBackgroundView.Animate()
							.SetDuration(100)
							.Alpha(0f);
					}
					progressIndicator.Animate().Cancel();
					progressIndicator.Animate()
						.SetDuration(100)
						.Alpha(0f);
				}
				else
				{
					contentLayout.Alpha = 1f;
					if (DarkenBackground)
					{
						darkenBackgroundView.Alpha = 0f;
					}

					progressIndicator.Alpha = 0f;
				}
			}
		}

		public TimeSpan ProgressIndicatorDelay
		{
			get => progressIndicatorDelay;
			set
			{
				progressIndicatorDelay = value;

				// A delay of exactly MaxValue removes the indicator from layout. Any other value
				// makes it visible but it stays transparent until SetIsLoading raises its alpha.
				progressIndicator.Visibility = value == TimeSpan.MaxValue ? ViewStates.Gone : ViewStates.Visible;
			}
		}

		public bool DarkenBackground
		{
			// There is no separate field for this. The darkening layer's visibility is the stored
			// state, and SetIsLoading reads it on every call.
			get => darkenBackgroundView.Visibility == ViewStates.Visible;
			set => darkenBackgroundView.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
		}

		public Color ProgressIndicatorTint
		{
			// Only one indicator colour is ever set here and in Inflate, so the first entry is the
			// current tint.
			get => new(progressIndicator.GetIndicatorColor().First());
			set => progressIndicator.SetIndicatorColor(new int[] { value });
		}

		public bool IsLoading => isLoading;

		public bool IsSmallProgressIndicator
		{
			get => isSmallProgressIndicator;
			set
			{
				isSmallProgressIndicator = value;
				if (value)
				{
					// The small indicator is 20 dp and the default is 40 dp.
					progressIndicator.IndicatorSize = (int)Resources.DisplayMetrics.DpToPx(20d);
				}
				else
				{
					progressIndicator.IndicatorSize = (int)Resources.DisplayMetrics.DpToPx(40d);
				}
			}
		}

		/// <summary>
		/// Views inflated in Inflate pass through here before contentLayout is assigned, so their
		/// three ids must go to the frame itself. Any other child, such as content declared inside
		/// this view in XML, lands in contentLayout and fades with the loading state. The remaining
		/// AddView overloads route children the same way.
		/// </summary>
		public override void AddView(View child)
		{
			if (child.Id == Resource.Id.constraint_layout_content || child.Id == Resource.Id.progress_indicator || child.Id == Resource.Id.view_darken_background)
			{
				base.AddView(child);
				return;
			}

			contentLayout.AddView(child);
		}

		public override void AddView(View child, int index)
		{
			if (child.Id == Resource.Id.constraint_layout_content || child.Id == Resource.Id.progress_indicator || child.Id == Resource.Id.view_darken_background)
			{
				base.AddView(child, index);
				return;
			}

			contentLayout.AddView(child, index);
		}

		public override void AddView(View child, ViewGroup.LayoutParams @params)
		{
			if (child.Id == Resource.Id.constraint_layout_content || child.Id == Resource.Id.progress_indicator || child.Id == Resource.Id.view_darken_background)
			{
				base.AddView(child, @params);
				return;
			}

			contentLayout.AddView(child, @params);
		}

		public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
		{
			if (child.Id == Resource.Id.constraint_layout_content || child.Id == Resource.Id.progress_indicator || child.Id == Resource.Id.view_darken_background)
			{
				base.AddView(child, index, @params);
				return;
			}

			contentLayout.AddView(child, index, @params);
		}

		public override void AddView(View child, int width, int height)
		{
			if (child.Id == Resource.Id.constraint_layout_content || child.Id == Resource.Id.progress_indicator || child.Id == Resource.Id.view_darken_background)
			{
				base.AddView(child, width, height);
				return;
			}

			contentLayout.AddView(child, width, height);
		}

        /// <summary>
        /// Releases the managed wrappers of the inner views and clears the fields before the base
        /// disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (contentLayout != null)
            {
                contentLayout.Dispose();
                contentLayout = null;
            }

            if (darkenBackgroundView != null)
            {
                darkenBackgroundView.Dispose();
				darkenBackgroundView = null;
            }

			if (progressIndicator != null)
			{
				progressIndicator.Dispose();
				progressIndicator = null;
			}

			base.Dispose(disposing);
        }
    }
}

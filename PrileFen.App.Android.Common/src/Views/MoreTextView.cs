/*
 * Shows text in an inner text view and reveals a "more" row only when the text does not fit.
 * Setting Text registers a global layout listener. After layout, OnGlobalLayout checks whether the
 * last line was ellipsized, shows or hides the row, and then unregisters itself. Clicks on the
 * more label are re-raised as MoreClicked with this view as sender.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace PrileFen.App.Android.Common.Views
{
	public class MoreTextView : FrameLayout, ViewTreeObserver.IOnGlobalLayoutListener
	{
		private TextView? textView;
		private LinearLayout? moreLinearLayout;
		private TextView? moreTextView;

		public MoreTextView(Context context) : base(context)
		{
			Inflate();
		}

		public MoreTextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Inflate();
		}

		public MoreTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs,
			defStyleAttr)
		{
			Inflate();
		}

		private void Clicked(object sender, EventArgs e)
		{
			MoreClicked?.Invoke(this, EventArgs.Empty);
		}

		private void Inflate()
		{
			Inflate(Context, Resource.Layout.view_more_text_view, this);

			textView = FindViewById<TextView>(Resource.Id.text_view);
			moreLinearLayout = FindViewById<LinearLayout>(Resource.Id.linear_layout_more);
			moreTextView = FindViewById<TextView>(Resource.Id.text_view_more);

			moreTextView.Click += Clicked;

			textView.ViewTreeObserver.AddOnGlobalLayoutListener(this);
		}

		public string Text
		{
			get => textView.Text;
			set
			{
				textView.Text = value;
				// Removing before adding keeps a single registration, so each text change arms one
				// check.
				textView.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
				textView.ViewTreeObserver.AddOnGlobalLayoutListener(this);
			}
		}

		public string MoreButtonText
		{
			get => moreTextView.Text;
			set => moreTextView.Text = value;
		}

		public global::Android.Graphics.Color MoreButtonTint
		{
			get => new global::Android.Graphics.Color(moreTextView.CurrentTextColor);
			set => moreTextView.SetTextColor(value);
		}

		public event EventHandler MoreClicked;

		public void OnGlobalLayout()
		{
			// Layout stays null until the text view is laid out; the listener stays registered so
			// a later pass retries.
			if (textView.Layout == null)
			{
				return;
			}

			// Empty text has no lines to inspect, so the more row keeps its previous visibility.
			if (textView.Layout.LineCount == 0)
			{
				textView.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
				return;
			}

			// If the last line has any ellipsized characters, the text was cut short.
			if (textView.Layout.GetEllipsisCount(textView.Layout.LineCount - 1) > 0)
			{
				moreLinearLayout.Visibility = ViewStates.Visible;
			}
			else
			{
				moreLinearLayout.Visibility = ViewStates.Gone;
			}

			// After this one check, later layout passes do not toggle the row; only the Text
			// setter re-arms it.
			textView.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
		}

		protected override void Dispose(bool disposing)
		{
			if (textView != null)
			{
				textView.Dispose();
				textView = null;
			}

			if (moreTextView != null)
			{
				moreTextView.Click -= Clicked;
				moreTextView.Dispose();
				moreTextView = null;
			}

			if (moreLinearLayout != null)
			{
				moreLinearLayout.Dispose();
				moreLinearLayout = null;
			}

			base.Dispose(disposing);
		}
	}
}

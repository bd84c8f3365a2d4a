/*
 * Shows text with a "more" button that appears only when the text was ellipsized. After the first
 * usable layout pass, OnGlobalLayout inspects the text's last line and shows or hides the button.
 * It then unregisters itself, so the check runs once. Taps on the button are forwarded as
 * MoreClicked.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace PrileFen.App.Android.Common.Views
{
	public class DarkMoreTextView : FrameLayout, ViewTreeObserver.IOnGlobalLayoutListener
	{
		private TextView? textView;
		private LinearLayout? moreLinearLayout;
		private TextView? moreTextView;

		public DarkMoreTextView(Context context) : base(context)
		{
			Inflate();
		}

		public DarkMoreTextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Inflate();
		}

		public DarkMoreTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs,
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
			Inflate(Context, Resource.Layout.view_dark_more_text_view, this);

			textView = FindViewById<TextView>(Resource.Id.text_view);
			moreLinearLayout = FindViewById<LinearLayout>(Resource.Id.linear_layout_more);
			moreTextView = FindViewById<TextView>(Resource.Id.text_view_more);

			moreTextView.Click += Clicked;

			// The line count and ellipsis information exist only after layout, so the check is
			// deferred to the global layout callback.
			textView.ViewTreeObserver.AddOnGlobalLayoutListener(this);
		}

		public string Text
		{
			get => textView.Text;
			set => textView.Text = value;
		}

		public string MoreButtonText
		{
			get => moreTextView.Text;
			set => moreTextView.Text = value;
		}

		public global::Android.Graphics.Color MoreButtonTint
		{
			get => new (moreTextView.CurrentTextColor);
			set => moreTextView.SetTextColor(value);
		}

		public event EventHandler MoreClicked;

		/// <summary>
		/// Runs once per inflation. Later changes to Text do not re-check ellipsizing, because the
		/// listener is removed here.
		/// </summary>
		public void OnGlobalLayout()
		{
			// With no layout yet, the listener stays registered so a later layout pass retries.
			if (textView.Layout == null)
			{
				return;
			}

			if (textView.Layout.LineCount == 0)
			{
				textView.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
				return;
			}

			if (textView.Layout.GetEllipsisCount(textView.Layout.LineCount - 1) > 0)
			{
				moreLinearLayout.Visibility = ViewStates.Visible;
			}
			else
			{
				moreLinearLayout.Visibility = ViewStates.Gone;
			}

			textView.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
		}

		/// <summary>
		/// Detaches the click handler before disposing the button so the handler no longer
		/// references this view.
		/// </summary>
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

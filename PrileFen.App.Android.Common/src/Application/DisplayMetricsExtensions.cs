using Android.Content;
using Android.Text;
using Android.Util;

namespace PrileFen.App.Android.Common.Application
{
    public static class DisplayMetricsExtensions
    {
        /// <summary>
        ///Converts a px value into a dp value
        /// </summary>
        public static double PxToDp(this DisplayMetrics displayMetrics, double px)
        {
            // Density is px per dp, so 48 px at density 3 gives 16 dp.
            return px / displayMetrics.Density;
        }

        /// <summary>
        ///Converts a dp value into a px value
        /// </summary>
        public static double DpToPx(this DisplayMetrics displayMetrics, double dp)
        {
            return dp * displayMetrics.Density;
        }

        /// <summary>
        ///Converts a dp value into a px value with the context's display metrics
        /// </summary>
        public static double DpToPx(this Context context, double dp)
        {
            return context.Resources.DisplayMetrics.DpToPx(dp);
        }

        /// <summary>
        ///Converts a px value into a sp value
        /// </summary>
        public static double PxToSp(this DisplayMetrics displayMetrics, double px)
        {
            // ScaledDensity also takes in the user's font scale, so sp and dp differ when that
            // scale is not 1.
            return px / displayMetrics.ScaledDensity;
        }

        /// <summary>
        ///Converts a sp value into a px value
        /// </summary>
        public static double SpToPx(this DisplayMetrics displayMetrics, double sp)
        {
            return sp * displayMetrics.ScaledDensity;
        }

        /// <summary>
        ///Calculates the height of single line text
        /// </summary>
        /// <param name="textSize">textSize in SP</param>
        public static double GetTextHeight(this DisplayMetrics displayMetrics, double textSize)
        {
            // A single space gives the height of one line at this size, whatever the glyphs.
            return displayMetrics.GetTextHeight(" ", null, textSize);
        }

        /// <summary>
        ///Calculates the height of the specified text given the width and textSize
        /// </summary>
        /// <param name="textSize">textSize in SP</param>
        public static double GetTextHeight(this DisplayMetrics displayMetrics, string text, double? width, double textSize)
        {
            using (TextPaint paint = new TextPaint())
            {
                paint.AntiAlias = true;
                // TextPaint takes pixels, so the sp size is scaled first; for example, 14 sp at a
                // scaled density of 2 becomes 28 px.
                paint.TextSize = (float)displayMetrics.SpToPx(textSize);

                // A null width means no wrapping, so the result is the height of unwrapped text;
                // lines only wrap when a width is given.
                using (StaticLayout layout = new StaticLayout(text, paint, (int)(width ?? int.MaxValue), Layout.Alignment.AlignNormal, 1, 1, false))
                {
                    return layout.Height;
                }
            }
        }
    }
}

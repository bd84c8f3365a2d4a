/*
 * Converts the shared Vod Color, built from its R, G and B components, into Android colors and
 * ColorStateLists. This includes two-entry lists that switch on the enabled or checked state.
 */
using Android.Content.Res;
using Android.Graphics;

namespace PrileFen.App.Android.Common.Services.Vod
{
    public static class ColorExtensions
    {
        /// <summary>
        /// Color.Rgb takes no alpha, so the result is always fully opaque.
        /// </summary>
        public static global::Android.Graphics.Color ToColor(this PrileFen.App.Common.Services.Vod.Color color)
        {
            return global::Android.Graphics.Color.Rgb(color.R, color.G, color.B);
        }

        public static ColorStateList ToColorStateList(this PrileFen.App.Common.Services.Vod.Color color)
        {
            return ColorStateList.ValueOf(color.ToColor());
        }

        /// <summary>
        /// Android uses the first state set that matches. The negated enabled attribute matches
        /// disabled views, which get disabledColor, and the empty set matches everything else with
        /// the Vod color.
        /// </summary>
        public static ColorStateList ToDisabledColorStateList(this PrileFen.App.Common.Services.Vod.Color color, global::Android.Graphics.Color disabledColor)
        {
            return new ColorStateList(
                new [] {
                    new [] { global::Android.Resource.Attribute.StateEnabled * -1 },
                    new int[] { }
                },
                new int[] {
                    disabledColor,
                    global::Android.Graphics.Color.Rgb(color.R, color.G, color.B)
                }
            );
        }

        /// <summary>
        /// Same two-entry shape keyed on checked: unchecked views get defaultColor and checked
        /// views get the Vod color.
        /// </summary>
        public static ColorStateList ToCheckedColorStateList(this PrileFen.App.Common.Services.Vod.Color color, global::Android.Graphics.Color defaultColor)
        {
            return new ColorStateList(
                new [] {
                    new [] { global::Android.Resource.Attribute.StateChecked * -1 },
                    new int[] { }
                },
                new int[] {
                    defaultColor,
                    global::Android.Graphics.Color.Rgb(color.R, color.G, color.B)
                }
            );
        }
    }
}

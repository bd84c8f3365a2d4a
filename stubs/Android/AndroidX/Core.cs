// Stand-in for AndroidX.Core's compat helpers the app calls: they set the tint on the item or view,
// as the platform does from API 26 on.
using Android.Content.Res;
using Android.Views;
using Android.Widget;

namespace AndroidX.Core.View
{
    public static class MenuItemCompat
    {
        public static void SetIconTintList(IMenuItem item, ColorStateList tint)
        {
            if (item is MenuItem menuItem)
            {
                menuItem.IconTintList = tint;
            }
        }
    }
}

namespace AndroidX.Core.Widget
{
    public static class ImageViewCompat
    {
        public static void SetImageTintList(ImageView view, ColorStateList tint) => view.ImageTintList = tint;
    }
}

using Android.App;
using Android.Content;
using Android.Views.InputMethods;

namespace PrileFen.App.Android.Common.Services
{
    public static class CompatibilityExtensions
    {
        /// <summary>
        /// Closes the on-screen keyboard over the activity's window, if it is open.
        /// </summary>
        public static void HideVirtualKeyboard(Activity activity)
        {
            (activity.GetSystemService(Context.InputMethodService) as InputMethodManager)?.HideSoftInputFromWindow(activity.Window?.DecorView?.WindowToken, HideSoftInputFlags.None);
        }
    }
}

/*
 * Wraps NavController.Navigate so that a navigation the controller rejects with
 * IllegalArgumentException is silently dropped instead of crashing the caller.
 */
using Android.OS;
using AndroidX.Navigation;
using Java.Lang;

namespace PrileFen.App.Android.Common.Services.Navigation
{
    public static class NavControllerExtensions
    {
        public static void TryNavigate(this NavController navController, int actionId)
        {
            try
            {
                // If actionId cannot be resolved from the current destination, the exception is
                // swallowed and the back stack stays as it was.
                navController.Navigate(actionId);
            }
            catch (IllegalArgumentException)
            {
            }
        }

        public static void TryNavigate(this NavController navController, int actionId, Bundle bundle)
        {
            try
            {
                navController.Navigate(actionId, bundle);
            }
            catch (IllegalArgumentException)
            {
            }
        }
    }
}

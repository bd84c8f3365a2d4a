/*
 * Extension helpers that give a fragment access to the services, resources, window metrics and
 * view models of its host. The service and window members dereference fragment.Activity, so they
 * need the fragment to be attached to an activity when called.
 */
using Android.OS;
using Android.Util;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using Java.Lang;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.ViewModels;
using Color = Android.Graphics.Color;
using ColorStateList = Android.Content.Res.ColorStateList;

namespace PrileFen.App.Android.Common.Services
{
    public static class FragmentExtensions
    {
        public static T GetService<T>(this Fragment fragment)
        {
            // The application object is cast to AndroidApplication and the lookup is delegated to
            // its Services.
            return (fragment.Activity.Application as AndroidApplication).Services.Get<T>();
        }

        public static Color GetColor(this Fragment fragment, int colorId)
        {
            return fragment.Resources.GetColor(colorId);
        }

        public static ColorStateList GetColorStateList(this Fragment fragment, int id)
        {
            return fragment.Resources.GetColorStateList(id);
        }

        /// <summary>
        /// Fills the caller-supplied DisplayMetrics in place from the default display instead of
        /// returning a new object.
        /// </summary>
        public static void GetDefaultDisplayMetrics(this Fragment fragment, DisplayMetrics outDisplayMetrics)
        {
            fragment.Activity.WindowManager.DefaultDisplay.GetMetrics(outDisplayMetrics);
        }

        /// <summary>
        /// CurrentWindowMetrics is available from Android API level 30. The width and height
        /// helpers read the same bounds rectangle.
        /// </summary>
        public static int GetCurrentWindowBoundsWidth(this Fragment fragment)
        {
            return fragment.Activity.WindowManager.CurrentWindowMetrics.Bounds.Width();
        }

        public static int GetCurrentWindowBoundsHeigh(this Fragment fragment)
        {
            return fragment.Activity.WindowManager.CurrentWindowMetrics.Bounds.Height();
        }

        public static T GetViewModel<T>(this Fragment fragment)
            where T : BaseViewModel
        {
            return GetViewModel<T>(fragment, null);
        }

        public static T GetViewModel<T>(this Fragment fragment, Bundle? bundle)
            where T : BaseViewModel
        {
            // The view model is scoped to the fragment rather than its activity, so it is kept in
            // the fragment's own store. The bundle may be null.
            var viewModel = new ViewModelProvider(fragment).Get(Class.FromType(typeof(T))) as T;
            viewModel.LoadBundle(bundle);
            return viewModel;
        }
    }
}

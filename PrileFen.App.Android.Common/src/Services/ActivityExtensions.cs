/*
 * Extension helpers for an AppCompat activity. They fetch a view model scoped to the activity
 * through the AndroidX ViewModelProvider, pass it an optional bundle, and read a color resource.
 */
using AndroidX.AppCompat.App;
using AndroidX.Lifecycle;
using Color = Android.Graphics.Color;
using PrileFen.App.Android.Common.ViewModels;

namespace PrileFen.App.Android.Common.Services
{
    public static class ActivityExtensions
    {
        public static T GetViewModel<T>(this AppCompatActivity activity)
            where T : BaseViewModel
        {
            return GetViewModel<T>(activity, null);
        }

        public static T GetViewModel<T>(this AppCompatActivity activity, global::Android.OS.Bundle? bundle)
            where T : BaseViewModel
        {
            // The provider hands back the instance already stored for this activity and type if
            // there is one. LoadBundle still runs on every call, including with null from the
            // one-argument overload.
            var viewModel = new ViewModelProvider(activity).Get(Java.Lang.Class.FromType(typeof(T))) as T;
            viewModel.LoadBundle(bundle);
            return viewModel;
        }

        public static Color GetResourceColor(this AppCompatActivity activity, int colorId)
        {
            return activity.Resources.GetColor(colorId);
        }
    }
}

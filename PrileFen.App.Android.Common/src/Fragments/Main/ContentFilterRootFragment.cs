/*
 * Shows a content-filter dialog that hosts its own nested navigation graph, either fullscreen or
 * as a bounded floating window depending on the window size. IsFullscreen is asked separately in
 * OnCreate (style), OnCreateDialog (animation) and OnCreateView (container size), so all three
 * make the same choice for a given window. OnResume moves the nested host off its blank start
 * destination, passing on the view model's listener id and filter. The dialog's back key is routed
 * through OnKey, which steps back inside the nested graph or, when its stack is empty, in the
 * activity's root graph.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Navigation;
using AndroidX.Navigation.Fragment;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.ViewModels.Main;
using PrileFen.App.Common.Services.Vod.Pages;
using AndroidX.Fragment.App;
using Android.Content;
using Android.App;

namespace PrileFen.App.Android.Common.Fragments.Main
{
    [Register("PrileFen.App.Android.Common.Fragments.Main.ContentFilterRootFragment")]
    public class ContentFilterRootFragment : AndroidX.Fragment.App.DialogFragment, IDialogInterfaceOnKeyListener
    {
        NavigationService? navigationService;
        FragmentContainerView? fragmentContainerView;
        ContentFilterRootViewModel? viewModel;
        /// <summary>
        /// Converts the window size from pixels to dp and picks fullscreen when the width is under
        /// 600dp or the height is under 500dp. For example, a 411x891dp phone is fullscreen, but a
        /// 1280x800dp tablet window is not. API 30 and later read the current window bounds; older
        /// versions fall back to the default display metrics.
        /// </summary>
        bool IsFullscreen()
        {
            double screenWidthDp, screenHeightDp;
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 30)
            {
                screenWidthDp = DisplayMetricsExtensions.PxToDp(Resources.DisplayMetrics, FragmentExtensions.GetCurrentWindowBoundsWidth(this));
                screenHeightDp = DisplayMetricsExtensions.PxToDp(Resources.DisplayMetrics, FragmentExtensions.GetCurrentWindowBoundsHeigh(this));
            }
            else
            {
                DisplayMetrics displayMetrics = new DisplayMetrics();
                FragmentExtensions.GetDefaultDisplayMetrics(this, displayMetrics!);
                screenWidthDp = DisplayMetricsExtensions.PxToDp(Resources.DisplayMetrics, displayMetrics.WidthPixels);
                screenHeightDp = DisplayMetricsExtensions.PxToDp(Resources.DisplayMetrics, displayMetrics.HeightPixels);
            }
            return (screenWidthDp < 600 || screenHeightDp < 500);
        }
        public override Dialog OnCreateDialog(Bundle? savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState)!;

            // Uses the same test as the style chosen in OnCreate, so a fullscreen dialog also gets
            // the fullscreen window animation and a regular one does not.
            if (IsFullscreen())
            {
                dialog.Window!.Attributes!.WindowAnimations |= global::_Microsoft.Android.Resource.Designer.Resource.Style.FullscreenDialogAnimation;
            }
            else
            {
                dialog.Window!.Attributes!.WindowAnimations &= ~global::_Microsoft.Android.Resource.Designer.Resource.Style.FullscreenDialogAnimation;
            }

            // Take over back button functionality
            dialog.SetOnKeyListener(this);

            return dialog;
        }
        public override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            navigationService = this.GetService<NavigationService>();
            // The view model is built from the fragment arguments, and its ListenerInstanceId and
            // Filter are forwarded to the nested graph in OnResume.
            viewModel = this.GetViewModel<ContentFilterRootViewModel>(Arguments);

            // SetStyle runs here because DialogFragment only applies a style set before
            // OnCreateDialog builds the dialog.
            if (IsFullscreen())
            {
                // Fullscreen Dialog
                SetStyle((int)DialogFragmentStyle.NoFrame, global::_Microsoft.Android.Resource.Designer.Resource.Style.FullscreenDialog);
            }
            else
            {
                // Regular Dialog
                SetStyle((int)DialogFragmentStyle.Normal, global::_Microsoft.Android.Resource.Designer.Resource.Style.Dialog);
            }
        }
        public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            // Inflate Layout
            var view = inflater.Inflate(global::_Microsoft.Android.Resource.Designer.Resource.Layout.fragment_content_filter_root, container, false)!;
            fragmentContainerView = view.FindViewById<FragmentContainerView>(global::_Microsoft.Android.Resource.Designer.Resource.Id.nav_host_content_filter_fragment_root)!;

            if (!IsFullscreen())
            {
                // Unlike IsFullscreen, these hold raw pixel counts, so the fractions below are in
                // pixels and are compared against caps converted from dp.
                int screenWidthDp, screenHeightDp;
                if ((int)global::Android.OS.Build.VERSION.SdkInt >= 30)
                {
                    screenWidthDp = FragmentExtensions.GetCurrentWindowBoundsWidth(this);
                    screenHeightDp = FragmentExtensions.GetCurrentWindowBoundsHeigh(this);
                }
                else
                {
                    DisplayMetrics displayMetrics = new DisplayMetrics();
                    FragmentExtensions.GetDefaultDisplayMetrics(this, displayMetrics!);
                    screenWidthDp = displayMetrics.WidthPixels;
                    screenHeightDp = displayMetrics.HeightPixels;
                }

                // The container is capped at 600x800dp or 90% of the width and 80% of the height,
                // whichever is smaller. Example at density 2 with a 1280x800dp window: the width
                // is min(1200, 2304) = 1200px and the height is min(1600, 1280) = 1280px.
                int maxWidth = (int)Math.Min(
                    DisplayMetricsExtensions.DpToPx(Resources!.DisplayMetrics, 600), screenWidthDp * 0.9);
                int maxHeight = (int)Math.Min(
                    DisplayMetricsExtensions.DpToPx(Resources!.DisplayMetrics, 800), screenHeightDp * 0.8);

                fragmentContainerView.LayoutParameters = new FrameLayout.LayoutParams(maxWidth, maxHeight);
            }
            else
            {
                fragmentContainerView.LayoutParameters = new FrameLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            }

            

            return view;
        }
        /// <summary>
        /// The container reference is disposed and cleared before the base teardown. The navigation
        /// service, obtained in OnCreate, then frees its view resources.
        /// </summary>
        public override void OnDestroyView()
        {
            if (fragmentContainerView != null)
            {
                fragmentContainerView.Dispose();
                fragmentContainerView = null;
            }

            base.OnDestroyView();
            navigationService!.FreeViewResources();
        }
        public override void OnResume()
        {
            base.OnResume();
            // The nested host starts on a blank destination and moves to the filter screen only
            // from there. Later resumes, once another destination is current, navigate nowhere, so
            // the user's place in the nested graph is kept.
            var fragment = ChildFragmentManager.FindFragmentById(global::_Microsoft.Android.Resource.Designer.Resource.Id.nav_host_content_filter_fragment_root) as NavHostFragment;
            if (fragment!.NavController.CurrentDestination!.Id == global::_Microsoft.Android.Resource.Designer.Resource.Id.fragment_blank)
            {
                Bundle bundle = new Bundle();
                bundle.SetValue("ListenerInstanceId", viewModel!.ListenerInstanceId);
                bundle.SetValue("Filter", viewModel!.Filter);

                fragment.NavController.TryNavigate(global::_Microsoft.Android.Resource.Designer.Resource.Id.action_blank_to_content_filter, bundle);
            }
        }
        public bool OnKey(IDialogInterface? dialog, [GeneratedEnum] Keycode keyCode, KeyEvent? e)
        {
            // Returning false for other keys leaves them to the dialog's default handling.
            if (keyCode != Keycode.Back) return false;

            // The down event of Back is consumed so the dialog's default back handling never
            // starts; the navigation itself happens on the up event.
            if (e!.Action == KeyEventActions.Down)
            {
                return true; // Not interested
            }

            var fragment = (ChildFragmentManager.FindFragmentById(
                global::_Microsoft.Android.Resource.Designer.Resource.Id.nav_host_content_filter_fragment_root) as NavHostFragment)!;
            // If the nested host still has back stack entries, Back pops within it. Otherwise it
            // navigates up in the activity's root graph, which closes this dialog through
            // navigation rather than Dismiss.
            if (fragment.ChildFragmentManager.BackStackEntryCount > 0)
            {
                fragment.NavController.NavigateUp();
            }
            else
            {
                Navigation.FindNavController(Activity!, global::_Microsoft.Android.Resource.Designer.Resource.Id.nav_host_fragment_root).NavigateUp();
            }
            return true; // Handled
        }
    }
}

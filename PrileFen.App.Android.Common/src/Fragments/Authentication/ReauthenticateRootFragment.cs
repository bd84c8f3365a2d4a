/*
 * Hosts a reauthentication flow in a dialog that fills the screen on small windows and floats as a
 * bounded panel on larger ones. OnCreate picks the dialog theme, OnCreateDialog sets the window
 * animation and registers the fragment as key listener, and OnCreateView sizes the nested
 * navigation host; each repeats the same size test. OnResume moves the nested graph from its blank
 * start destination to sign-in, passing the view model's listener id. Back presses are swallowed
 * on key down and acted on at key up, stepping back in the nested graph or, when it is empty, in
 * the activity's root graph.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation.Fragment;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.ViewModels.Authentication;
using System;

namespace PrileFen.App.Android.Common.Fragments.Authentication
{
    public class ReauthenticateRootFragment : DialogFragment, IDialogInterfaceOnKeyListener
    {
        NavigationService? navigationService;
        FragmentContainerView? fragmentContainerView;
        ReauthenticateRootViewModel? viewModel;

        /// <summary>
        /// Measures the current window in dp, using window bounds on Android 11 and later and
        /// default display metrics before that. A window narrower than 600dp or shorter than 500dp
        /// counts as fullscreen: a 411x891dp phone gives true, an 800x1280dp tablet gives false.
        /// </summary>
        bool IsFullscreen()
        {
            double width, heigth;
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.R)
            {
                width = DisplayMetricsExtensions.PxToDp(Resources.DisplayMetrics, this.GetCurrentWindowBoundsWidth());
                heigth = DisplayMetricsExtensions.PxToDp(Resources.DisplayMetrics, this.GetCurrentWindowBoundsHeigh());

            }
            else
            {
                DisplayMetrics metrics = new DisplayMetrics();
                this.GetDefaultDisplayMetrics(metrics);
                width = DisplayMetricsExtensions.PxToDp(Resources.DisplayMetrics, metrics.WidthPixels);
                heigth = DisplayMetricsExtensions.PxToDp(Resources.DisplayMetrics, metrics.HeightPixels);
            }
            return width < 600 || heigth < 500;
        }

        public override Dialog OnCreateDialog(Bundle? savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);

            // The fullscreen animation style is set on the window only in fullscreen mode and
            // cleared otherwise.
            if (IsFullscreen())
            {
                dialog.Window.Attributes.WindowAnimations |= _Microsoft.Android.Resource.Designer.Resource.Style.FullscreenDialogAnimation;
            }
            else
            {
                dialog.Window.Attributes.WindowAnimations &= ~_Microsoft.Android.Resource.Designer.Resource.Style.FullscreenDialogAnimation;
            }

            // Routes key events, including Back, to OnKey before the dialog's own handling.
            dialog.SetOnKeyListener(this);

            return dialog;
        }

        public override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            navigationService = this.GetService<NavigationService>();
            viewModel = this.GetViewModel<ReauthenticateRootViewModel>(Arguments);

            // The style has to be chosen here, before OnCreateDialog builds the dialog; small
            // windows get a frameless fullscreen theme.
            if (IsFullscreen())
            {
                SetStyle(StyleNoFrame, _Microsoft.Android.Resource.Designer.Resource.Style.FullscreenDialog);
            }
            else
            {
                SetStyle(StyleNormal, _Microsoft.Android.Resource.Designer.Resource.Style.Dialog);
            }
        }

        public override global::Android.Views.View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            var view = inflater.Inflate(_Microsoft.Android.Resource.Designer.Resource.Layout.fragment_reauthenticate_root, container, false);

            fragmentContainerView = view.FindViewById<FragmentContainerView>(_Microsoft.Android.Resource.Designer.Resource.Id.nav_host_reauthenticate_fragment_root);

            if (!IsFullscreen())
            {
                // Kept in raw pixels, because the caps below are compared after DpToPx conversion.
                double width;
                double heigth;
                if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.R)
                {
                    width = this.GetCurrentWindowBoundsWidth();
                    heigth = this.GetCurrentWindowBoundsHeigh();

                }
                else
                {
                    DisplayMetrics metrics = new DisplayMetrics();
                    this.GetDefaultDisplayMetrics(metrics);
                    width = metrics.WidthPixels;
                    heigth = metrics.HeightPixels;
                }


                // With a 1600x2560px window at density 2: width is min(1200, 1440) = 1200px and
                // height is min(1600, 2048) = 1600px.
                int tabletWidth = (int)Math.Min(Resources.DisplayMetrics!.DpToPx(600), width * 0.9); // Maximum width of 600dp or 90% of screen width
                int tabletHeight = (int)Math.Min(Resources.DisplayMetrics!.DpToPx(800), heigth * 0.8); // Maximum height of 800dp or 80% of screen height
                fragmentContainerView.LayoutParameters = new FrameLayout.LayoutParams(tabletWidth, tabletHeight);

            }
            else
            {
                fragmentContainerView.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            }

            return view;
        }

        public override void OnDestroyView()
        {
            // The container reference belongs to the current view, so it is released and cleared
            // with that view.
            if (fragmentContainerView != null)
            {
                fragmentContainerView.Dispose();
                fragmentContainerView = null;
            }
            base.OnDestroyView();
            // Depends on OnCreate having set navigationService; it runs after the base teardown.
            navigationService!.FreeViewResources();
        }

        public override void OnResume()
        {
            base.OnResume();

            var host = (ChildFragmentManager.FindFragmentById(_Microsoft.Android.Resource.Designer.Resource.Id.nav_host_reauthenticate_fragment_root) as NavHostFragment)!;

            // Navigating only from the blank destination keeps a later resume from opening sign-in
            // a second time.
            if (host.NavController.CurrentDestination!.Id == _Microsoft.Android.Resource.Designer.Resource.Id.fragment_blank)
            {
                var bundle = new Bundle();
                // The sign-in destination receives the view model's ListenerInstanceId under this
                // key.
                bundle.SetValue("ListenerInstanceId", viewModel!.ListenerInstanceId);

                host.NavController.TryNavigate(_Microsoft.Android.Resource.Designer.Resource.Id.action_blank_to_sign_in, bundle);
            }
        }

        public bool OnKey(IDialogInterface? dialog, [GeneratedEnum] Keycode keyCode, KeyEvent? e)
        {
            if (keyCode != Keycode.Back)
            {
                return false;
            }
            // Key down is consumed without action, so each press navigates only once, on key up.
            if (e!.Action == KeyEventActions.Down)
            {
                return true;
            }
            else
            {
                var host = (ChildFragmentManager.FindFragmentById(_Microsoft.Android.Resource.Designer.Resource.Id.nav_host_reauthenticate_fragment_root) as NavHostFragment)!;

                // Entries on the nested host's back stack mean the nested graph can step back;
                // otherwise the activity's root navigation controller steps up instead.
                if (host.ChildFragmentManager.BackStackEntryCount > 0)
                {
                    host.NavController.NavigateUp();
                }
                else
                {
                    var navController = AndroidX.Navigation.Navigation.FindNavController(Activity!, _Microsoft.Android.Resource.Designer.Resource.Id.nav_host_fragment_root);
                    navController.NavigateUp();
                }
            }
            // Every Back event ends here as handled, so the dialog never runs its default cancel
            // on Back.
            return true;
        }
    }
}

/*
 * Shows tenant selection as a dialog that hosts its own nested navigation graph. On small windows
 * it fills the screen, and on larger ones it is a sized, framed dialog. OnCreate picks the dialog
 * style, OnCreateDialog sets the window animation and attaches the key listener, and OnCreateView
 * sizes the nested host container. OnResume moves the nested graph from its blank start screen to
 * tenant selection. Back presses walk back through the nested graph first, then navigate up in the
 * activity's root graph.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using AndroidX.Navigation.Fragment;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.ViewModels.Authentication;
using JavaMath = System.Math;

namespace PrileFen.App.Android.Common.Fragments.Authentication
{
    [Register("PrileFen.App.Android.Common.Fragments.Authentication.SelectTenantRootFragment")]
    public class SelectTenantRootFragment : AndroidX.Fragment.App.DialogFragment, IDialogInterfaceOnKeyListener
    {
        private NavigationService navigationService = null!;
        private FragmentContainerView? fragmentContainerView = null!;
        private SelectTenantRootViewModel viewModel = null!;

        public SelectTenantRootFragment() : base()
        { }

        /// <summary>
        /// Returns true when the window is narrower than 600dp or shorter than 500dp. For example,
        /// a 411x891dp phone window is fullscreen, while an 800x1280dp tablet window is shown as a
        /// dialog. On API 30 and later it measures the current window bounds; on older versions it
        /// uses the default display metrics.
        /// </summary>
        private bool IsFullscreen()
        {
            double widthDps;
            double heightDps;

            if ((int)Build.VERSION.SdkInt >= 30)
            {
                widthDps = Resources!.DisplayMetrics!.PxToDp(this.GetCurrentWindowBoundsWidth());
                heightDps = Resources!.DisplayMetrics!.PxToDp(this.GetCurrentWindowBoundsHeigh());
            }
            else
            {
                var metrics = new DisplayMetrics();
                this.GetDefaultDisplayMetrics(metrics);

                widthDps = Resources!.DisplayMetrics!.PxToDp(metrics.WidthPixels);
                heightDps = Resources!.DisplayMetrics!.PxToDp(metrics.HeightPixels);
            }

            return widthDps < 600 || heightDps < 500;
        }

        public override Dialog OnCreateDialog(Bundle? savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);

            // The same size check chooses the style in OnCreate, so the animation here matches
            // that choice.
            if (this.IsFullscreen())
            {
                dialog.Window!.Attributes!.WindowAnimations |= Resource.Style.FullscreenDialogAnimation;
            }
            else
            {
                dialog.Window!.Attributes!.WindowAnimations &= ~Resource.Style.FullscreenDialogAnimation;
            }

            dialog.SetOnKeyListener(this);

            return dialog;
        }

        public override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.navigationService = this.GetService<NavigationService>();
            this.viewModel = this.GetViewModel<SelectTenantRootViewModel>(this.Arguments);

            // SetStyle must run before OnCreateDialog builds the dialog, which is why the choice
            // is made here. The fullscreen case uses NoFrame so the theme can fill the window.
            if (this.IsFullscreen())
            {
                this.SetStyle((int)DialogFragmentStyle.NoFrame, Resource.Style.FullscreenDialog);
            }
            else
            {
                this.SetStyle((int)DialogFragmentStyle.Normal, Resource.Style.Dialog);
            }
        }

        public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_select_tenant_root, container, false);
            this.fragmentContainerView = view!.FindViewById<FragmentContainerView>(Resource.Id.nav_host_select_tenant_fragment_root);

            // width and height below are in pixels, so the dp limits are converted before
            // comparing.
            if (!IsFullscreen())
            {
                double width;
                double height;

                if ((int)Build.VERSION.SdkInt >= 30)
                {
                    width = this.GetCurrentWindowBoundsWidth();
                    height = this.GetCurrentWindowBoundsHeigh();
                }
                else
                {
                    var metrics = new DisplayMetrics();
                    this.GetDefaultDisplayMetrics(metrics);

                    width = metrics.WidthPixels;
                    height = metrics.HeightPixels;
                }

                // Width is the smaller of 600dp and 90% of the window, and height the smaller of
                // 800dp and 80%. For example, at density 2 with a 1200px-wide window, 600dp is
                // 1200px and 90% is 1080px, so the width is 1080.
                var desiredWidth = (int)JavaMath.Min(Resources!.DisplayMetrics!.DpToPx(600), width * 0.9);
                var desiredHeight = (int)JavaMath.Min(Resources!.DisplayMetrics!.DpToPx(800), height * 0.8);

                this.fragmentContainerView!.LayoutParameters = new FrameLayout.LayoutParams(desiredWidth, desiredHeight);
            }
            else
            {
                this.fragmentContainerView!.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            }

            return view;
        }

        /// <summary>
        /// The container wrapper is disposed and the field cleared before the base teardown.
        /// Navigation view resources are released after it.
        /// </summary>
        public override void OnDestroyView()
        {
            if (this.fragmentContainerView != null)
            {
                this.fragmentContainerView!.Dispose();
                this.fragmentContainerView = null;
            }

            base.OnDestroyView();
            this.navigationService.FreeViewResources();
        }

        public override void OnResume()
        {
            base.OnResume();

            var navHostFragment = this.ChildFragmentManager.FindFragmentById(Resource.Id.nav_host_select_tenant_fragment_root) as NavHostFragment;
            var currentDestinationId = navHostFragment!.NavController.CurrentDestination!.Id;

            // Navigation happens only while the nested graph still sits on its blank start screen,
            // so resuming later does not push tenant selection a second time.
            if (currentDestinationId == Resource.Id.fragment_blank)
            {
                var bundle = new Bundle();

                // Forwards the listener id from the view model, built from this fragment's
                // arguments, to the tenant selection screen.
                bundle.SetValue("ListenerInstanceId", this.viewModel.ListenerInstanceId);

                navHostFragment!.NavController.TryNavigate(Resource.Id.action_blank_to_select_tenant, bundle);
            }
        }

        public bool OnKey(IDialogInterface? dialog, [GeneratedEnum] Keycode keyCode, KeyEvent? e)
        {
            // Returning false for other keys leaves them to the dialog's default handling.
            if (keyCode != Keycode.Back)
            {
                return false;
            }

            // The Down event is consumed so that navigation runs once, on the key's release.
            if (e!.Action == KeyEventActions.Down)
            {
                return true;
            }

            var navHostFragment = this.ChildFragmentManager.FindFragmentById(Resource.Id.nav_host_select_tenant_fragment_root) as NavHostFragment;

            // With entries on the nested back stack, Back steps back within the dialog's graph.
            // Otherwise it navigates up in the activity's root graph.
            if (navHostFragment!.ChildFragmentManager.BackStackEntryCount > 0)
            {
                navHostFragment!.NavController.NavigateUp();
            }
            else
            {
                var navController = Navigation.FindNavController(this.Activity!, Resource.Id.nav_host_fragment_root);
                navController.NavigateUp();
            }

            // Returning true consumes the key, so the dialog's own Back handling does not run as
            // well.
            return true;
        }
    }
}

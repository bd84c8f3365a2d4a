/*
 * Hosts the sign-in flow in a dialog that contains its own nested navigation host. IsFullscreen
 * decides the layout from the window size in OnCreate, OnCreateDialog and OnCreateView. Narrow or
 * short windows get a frameless fullscreen style. Larger windows get a normal dialog whose content
 * container is capped in pixels. On each resume, if the nested graph still sits on its blank start
 * destination, it is moved to the sign-in destination along with the ListenerInstanceId taken from
 * the view model. The dialog's key listener sends back presses up the nested stack first, then up
 * the activity's root navigation controller.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation.Fragment;
using System;
using _Microsoft.Android.Resource.Designer;
using AndroidX.Navigation;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.ViewModels.Authentication;

namespace PrileFen.App.Android.Common.Fragments.Authentication;

[Register("PrileFen.App.Android.Common.Fragments.Authentication.SignInRootFragment")]
public class SignInRootFragment : DialogFragment, IDialogInterfaceOnKeyListener
{
    private NavigationService? navigationService;
    private FragmentContainerView? fragmentContainerView;
    private SignInRootViewModel? viewModel;

    /// <summary>
    /// Both branches overwrite the infinite starting values and put the window size through PxToDp
    /// before comparing it with the 600 and 500 thresholds. For example, a 411 x 891 window is
    /// fullscreen because its width is under 600, and so is a 900 x 450 window because its height
    /// is under 500. An 800 x 1280 window is not.
    /// </summary>
    private bool IsFullscreen()
    {
        var viewportWidth = double.PositiveInfinity;
        var viewportHeight = double.PositiveInfinity;

        if (OperatingSystem.IsAndroidVersionAtLeast(30))
        {
            viewportWidth = Resources.DisplayMetrics!.PxToDp(this.GetCurrentWindowBoundsWidth());
            viewportHeight = Resources.DisplayMetrics!.PxToDp(this.GetCurrentWindowBoundsHeigh());
        }
        else
        {
            var viewportSize = new DisplayMetrics();
            this.GetDefaultDisplayMetrics(viewportSize);

            viewportWidth = Resources.DisplayMetrics!.PxToDp(viewportSize.WidthPixels);
            viewportHeight = Resources.DisplayMetrics!.PxToDp(viewportSize.HeightPixels);
        }

        return viewportWidth < 600 || viewportHeight < 500;
    }

    /// <summary>
    /// The dialog registers this fragment as its key listener, so back presses reach OnKey instead
    /// of the dialog's own handling.
    /// </summary>
    public override global::Android.App.Dialog OnCreateDialog(Bundle? savedInstanceState)
    {
        var dialog = base.OnCreateDialog(savedInstanceState);

        // Allow instant opening of fullscreen dialogs
        if (IsFullscreen())
        {
            dialog!.Window!.Attributes!.WindowAnimations |= Resource.Style.FullscreenDialogAnimation;
        }
        else
        {
            dialog!.Window!.Attributes!.WindowAnimations &= ~Resource.Style.FullscreenDialogAnimation;
        }

        // Override back button
        dialog!.SetOnKeyListener(this);

        // Return dialog
        return dialog!;
    }

    /// <summary>
    /// The style is chosen here because DialogFragment applies SetStyle when it builds its dialog
    /// in OnCreateDialog, which runs after OnCreate. The same IsFullscreen test is made again in
    /// OnCreateDialog and OnCreateView.
    /// </summary>
    public override void OnCreate(Bundle? savedInstanceState)
    {
        // Pass call
        base.OnCreate(savedInstanceState);

        // Resolve services
        navigationService = this.GetService<NavigationService>();

        // Resolve view models
        viewModel = this.GetViewModel<SignInRootViewModel>(Arguments);

        // Determine if fullscreen
        if (IsFullscreen())
        {
            // Set fullscreen style
            SetStyle(StyleNoFrame, Resource.Style.FullscreenDialog);
        }
        else
        {
            // Set dialog style
            SetStyle(StyleNormal, Resource.Style.Dialog);
        }
    }

    public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        // Inflate layout
        var view = inflater.Inflate(
            Resource.Layout.fragment_sign_in_root,
            container,
            false);

        // Resolve views
        fragmentContainerView = view!.FindViewById<FragmentContainerView>(Resource.Id.nav_host_sign_in_fragment_root)!;

        // Determine if fullscreen
        if (!IsFullscreen())
        {
            // Measure width
            float viewportWidth;
            float viewportHeight;

            // These sizes stay in raw pixels, with no dp conversion, because
            // FrameLayout.LayoutParams takes pixel values.
            if (OperatingSystem.IsAndroidVersionAtLeast(30))
            {
                viewportWidth = this.GetCurrentWindowBoundsWidth();
                viewportHeight = this.GetCurrentWindowBoundsHeigh();
            }
            else
            {
                var viewportSize = new DisplayMetrics();
                this.GetDefaultDisplayMetrics(viewportSize);

                viewportWidth = viewportSize.WidthPixels;
                viewportHeight = viewportSize.HeightPixels;
            }

            // Each side takes the smaller of a fixed dp cap and a share of the window, and the int
            // cast truncates. For example, a 1000 x 1500 pixel window gives 900 wide, unless
            // DpToPx(600) is smaller, and 1200 high, unless DpToPx(800) is smaller.
            var maximumWidth = (int)Math.Min(Resources.DisplayMetrics!.DpToPx(600), viewportWidth * 0.9);
            var maximumHeight = (int)Math.Min(Resources.DisplayMetrics!.DpToPx(800), viewportHeight * 0.8);

            fragmentContainerView!.LayoutParameters = new FrameLayout.LayoutParams(
                maximumWidth,
                maximumHeight);
        }

        // Otherwise match dialog bounds
        else
        {
            // Set bounds
            fragmentContainerView.LayoutParameters = new FrameLayout.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.MatchParent);
        }

        // Return view
        return view;
    }

    /// <summary>
    /// The container view is disposed and cleared before the base call, so a recreated view
    /// resolves a fresh instance in OnCreateView. FreeViewResources is called only after the base
    /// teardown.
    /// </summary>
    public override void OnDestroyView()
    {
        // Free view resources
        if (fragmentContainerView != null)
        {
            fragmentContainerView!.Dispose();
            fragmentContainerView = null;
        }

        // Pass call
        base.OnDestroyView();

        // Free view resources
        navigationService!.FreeViewResources();
    }

    /// <summary>
    /// Navigation starts only from the blank destination, so resuming while a sign-in screen is
    /// already shown leaves the nested stack unchanged.
    /// </summary>
    public override void OnResume()
    {
        // Pass call
        base.OnResume();

        // Resolve root NavHostFragment
        var navHostFragment = ChildFragmentManager.FindFragmentById(Resource.Id.nav_host_sign_in_fragment_root) as NavHostFragment;

        // Determine if we are in initial "blank" destination
        if (navHostFragment!.NavController!.CurrentDestination!.Id == Resource.Id.fragment_blank)
        {
            // Enqueue navigation
            var arguments = new Bundle();
            // WelcomeFragment passes its InstanceId under this same key when it opens this dialog.
            // That id is the prefix of the "-SignedIn" result key the welcome screen listens for,
            // and it is forwarded to the sign-in destination here.
            arguments.SetValue("ListenerInstanceId", viewModel!.ListenerInstanceId);
            
            navHostFragment.NavController.TryNavigate(Resource.Id.action_blank_to_sign_in, arguments);
        }
    }

    /// <summary>
    /// Non-back keys return false, so the dialog keeps its default handling for them. When the
    /// nested host's child back stack has entries, up-navigation stays inside the nested graph.
    /// Otherwise the activity's root controller navigates up, which leaves this dialog. Returning
    /// true marks the back key as consumed.
    /// </summary>
    public bool OnKey(IDialogInterface? dialog, [GeneratedEnum] Keycode keyCode, KeyEvent? e)
    {
        // Ignore all buttons other than back button
        if (keyCode != Keycode.Back)
        {
            return false;
        }

        // Ignore key down
        if (e!.Action == KeyEventActions.Down)
        {
            // The down event is swallowed and the work is done on the following event, so one
            // press navigates only once.
            return true;
        }

        // Resolve root NavHostFragment
        var navHostFragment = ChildFragmentManager.FindFragmentById(Resource.Id.nav_host_sign_in_fragment_root) as NavHostFragment;

        // Determine if an nested navigation exists
        if (navHostFragment!.ChildFragmentManager.BackStackEntryCount > 0)
        {
            // Navigate back to parent fragment
            navHostFragment.NavController.NavigateUp();
        }
        else
        {
            // Navigate back to root fragment
            Navigation.FindNavController(Activity!, Resource.Id.nav_host_fragment_root)!.NavigateUp();
        }

        // Return done
        return true;
    }
}

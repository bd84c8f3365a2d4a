/*
 * Shows the profile area as a dialog that hosts its own navigation graph, and switches between a
 * fullscreen and a floating window based on the current window size in dp. OnCreate,
 * OnCreateDialog and OnCreateView each call IsFullscreen, so the theme, the window animation and
 * the container size all follow the same test. Key presses on the dialog reach OnKey, which steps
 * back inside the nested navigation host first and falls back to the activity's root navigation
 * controller.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation.Fragment;
using AndroidX.Navigation;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services;
using Java.Lang;
using Boolean = System.Boolean;
using Double = System.Double;
using String = System.String;
using Exception = System.Exception;
using Math = System.Math;
using Uri = Android.Net.Uri;
using Resource = _Microsoft.Android.Resource.Designer.Resource;

namespace PrileFen.App.Android.Common.Fragments.Profile
{
  public class ProfileRootFragment : DialogFragment, IDialogInterfaceOnKeyListener
  {
    private NavigationService? navigationService;

    private FragmentContainerView? fragmentContainerView;

    /// <summary>
    /// Returns true when the window is under 600 dp wide or under 500 dp high. For example, 1000 x
    /// 450 dp is fullscreen because of its height, while 1000 x 800 dp floats.
    /// </summary>
    private bool IsFullscreen()
    {
      Double containerWidth, containerHeight;
      // From API level R the current window bounds are measured; older versions use the default
      // display's metrics. Both are converted from pixels to dp.
      if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.R)
      {
        containerWidth = Resources!.DisplayMetrics!.PxToDp(this.GetCurrentWindowBoundsWidth());
        containerHeight = Resources!.DisplayMetrics!.PxToDp(this.GetCurrentWindowBoundsHeigh());
      }
      else
      {
        var displayMetrics = new DisplayMetrics();
        this.GetDefaultDisplayMetrics(displayMetrics);
        containerWidth = Resources!.DisplayMetrics!.PxToDp(displayMetrics.WidthPixels);
        containerHeight = Resources!.DisplayMetrics!.PxToDp(displayMetrics.HeightPixels);
      }

      return containerWidth < 600 || containerHeight < 500;
    }

    public override global::Android.App.Dialog OnCreateDialog(global::Android.OS.Bundle? savedInstanceState)
    {
      var dialog = base.OnCreateDialog(savedInstanceState);
      if (IsFullscreen())
      {
        // The fullscreen animation style's value is OR-ed into the window's animation attribute
        // here and masked out in the floating case.
        dialog.Window!.Attributes!.WindowAnimations |= Resource.Style.FullscreenDialogAnimation;
      }
      else
      {
        dialog.Window!.Attributes!.WindowAnimations &= ~Resource.Style.FullscreenDialogAnimation;
      }
      dialog.SetOnKeyListener(this);

      return dialog;
    }

    public override void OnCreate(global::Android.OS.Bundle? savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      navigationService = this.GetService<NavigationService>();

      // SetStyle must run before the dialog is created, which is why the theme is picked here and
      // not later.
      if (IsFullscreen())
      {
        SetStyle((int) StyleNoFrame, Resource.Style.FullscreenDialog);
      }
      else
      {
        SetStyle((int) StyleNormal, Resource.Style.Dialog);
      }
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup? container, global::Android.OS.Bundle? savedInstanceState)
    {
      var view = inflater.Inflate(Resource.Layout.fragment_profile_root, container, false)!;

      fragmentContainerView = view.FindViewById<FragmentContainerView>(Resource.Id.nav_host_profile_fragment_root);

      if (!IsFullscreen())
      {
        Double containerWidth, containerHeight;
        if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.R)
        {
          containerWidth = this.GetCurrentWindowBoundsWidth();
          containerHeight = this.GetCurrentWindowBoundsHeigh();
        }
        else
        {
          var displayMetrics = new DisplayMetrics();
          this.GetDefaultDisplayMetrics(displayMetrics);
          containerWidth = displayMetrics.WidthPixels;
          containerHeight = displayMetrics.HeightPixels;
        }

        // Width is capped at 600 dp or 90% of the window, and height at 800 dp or 80%. With
        // DpToPx(600) at 1200 and a 2000 px wide window, the width is min(1200, 1800) = 1200.
        Int32 composeViewWidth = (Int32) System.Math.Min(Resources!.DisplayMetrics!.DpToPx(600), containerWidth * 0.9);
        Int32 composeViewHeight = (Int32) System.Math.Min(Resources!.DisplayMetrics!.DpToPx(800), containerHeight * 0.8);
        fragmentContainerView!.LayoutParameters = new FrameLayout.LayoutParams(composeViewWidth, composeViewHeight);
      }
      else
      {
        fragmentContainerView!.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
      }

      return view;
    }

    /// <summary>
    /// The container is disposed and cleared before the base teardown; the navigation service frees
    /// view resources after it.
    /// </summary>
    public override void OnDestroyView()
    {
      if (fragmentContainerView != null)
      {
        fragmentContainerView!.Dispose();
        fragmentContainerView = null;
      }

      base.OnDestroyView();

      navigationService!.FreeViewResources();
    }

    public bool OnKey(global::Android.Content.IDialogInterface? dialog, [global::Android.Runtime.GeneratedEnum] Keycode keyCode, KeyEvent? e)
    {
      if (keyCode != Keycode.Back)
      {
        return false;
      }

      // The Down event is consumed without acting, so navigation happens once, on the matching Up
      // event.
      if (e!.Action == KeyEventActions.Down)
      {
        return true;
      }

      var navigationHost = ChildFragmentManager.FindFragmentById(Resource.Id.nav_host_profile_fragment_root) as NavHostFragment;
      // Entries on the nested host's back stack mean a page was pushed inside this dialog, so the
      // step back stays there. Otherwise the activity's root navigation controller navigates up.
      if (navigationHost!.ChildFragmentManager.BackStackEntryCount > 0)
      {
        navigationHost!.NavController!.NavigateUp();
      }
      else
      {
        AndroidX.Navigation.Navigation.FindNavController(Activity!, Resource.Id.nav_host_fragment_root)!.NavigateUp();
      }

      return true;
    }
  }
}

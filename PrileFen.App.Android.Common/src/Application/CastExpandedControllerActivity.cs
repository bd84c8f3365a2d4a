/*
 * Cast expanded-controller screen, locked to portrait and launched single-task, that adds a cast
 * route button to the screen's options menu.
 */
using Android.App;
using Android.Gms.Cast.Framework;
using Android.Gms.Cast.Framework.Media.Widget;

namespace PrileFen.App.Android.Common.Application;

[Activity(Label = "@string/activity_name", Theme = "@style/AppExpandedControllerTheme", Exported = false, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait, LaunchMode = global::Android.Content.PM.LaunchMode.SingleTask, HardwareAccelerated = true)]
[IntentFilter(new[] { "android.intent.action.MAIN" })]
[MetaData("android.support.PARENT_ACTIVITY", Value = "PrileFen.App.Android.Common.Application.MainActivity")]
public class CastExpandedControllerActivity : ExpandedControllerActivity
{
    // Calls the base first so its own items stay, then inflates the menu that must contain
    // `item_cast` for the route button; returning true shows the menu.
    public override bool OnCreateOptionsMenu(global::Android.Views.IMenu menu) {
        base.OnCreateOptionsMenu(menu);

        this.MenuInflater.Inflate(Resource.Menu.menu_expanded_controller, menu);
        CastButtonFactory.SetUpMediaRouteButton(this, menu, Resource.Id.item_cast);

        return true;
    }
}

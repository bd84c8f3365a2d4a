/*
 * Shows the episode screen's error and re-login dialogs. Each method returns at once unless the
 * fragment is resumed. It then passes the adapter the item count and a one-index Range at the
 * Header item's position, and shows a Material alert built from localized strings. The positive
 * button's text is tinted with the tenant highlight color. The service-error variant hands the
 * exception and color to the navigation service instead. The re-login dialog flags the view model
 * before it navigates.
 */
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using AndroidX.ViewPager2.Adapter;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.ViewModels.Details;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod.Persons;
using PrileFen.App.Common.Services.Vod.Seasons;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services;
using Google.Android.Material.Dialog;
using Google.Android.Material.TextField;
using System;
using System.Linq;
using _Microsoft.Android.Resource.Designer;
using Range = PrileFen.App.Common.Services.Range;

namespace PrileFen.App.Android.Common.Fragments.Details
{
    public partial class EpisodeFragment : Fragment, IFragmentResultListener
    {
        private void ShowDownloadFailedDialog()
        {
            // Without this guard nothing happens at all: the adapter is not notified and no dialog
            // is shown.
            if (!IsResumed)
                return;
            // Both ends of the Range are the Header's index in a fresh list copy, so the
            // notification covers that one position. If Header is absent, IndexOf returns -1 for
            // both ends.
            this.adapter.NotifyChanged(this.items.Count(), new Range(this.items.ToList().IndexOf(Item.Header), this.items.ToList().IndexOf(Item.Header)));
            ((TextView)new MaterialAlertDialogBuilder(Activity)
                .SetTitle(this.localizationService.Get($"Views:Dialog:DownloadFailed:Title"))
                .SetMessage(this.localizationService.Get($"Views:Dialog:DownloadFailed:Message"))
                .SetPositiveButton(this.localizationService.Get($"Views:Dialog:DownloadFailed:OkButton"), (s, e) => { })
                .Show()
                .GetButton((int)DialogButtonType.Positive))
                .SetTextColor(this.viewModel.Tenant.HighlightColor.ToColor());
        }

        /// <summary>
        /// Same guard and adapter notification as the dialog methods, but the exception and tenant
        /// color go to the navigation service's ShowAlert rather than a local builder.
        /// </summary>
        private void ShowServiceExceptionAlert(ServiceException exception)
        {
            if (!IsResumed)
                return;
            adapter.NotifyChanged(items.Count(), new Range(this.items.ToList().IndexOf(Item.Header), this.items.ToList().IndexOf(Item.Header)));
            // The highlight color is passed unconverted, whereas the dialog methods call ToColor
            // on it themselves.
            this.navigationService.ShowAlert(this, this.viewModel.Tenant.HighlightColor, exception);
        }

        /// <summary>
        /// Same pattern as the download-failed dialog, using the PinInvalid localization keys.
        /// </summary>
        private void ShowEnteringPinFailedDialog()
        {
            if (!IsResumed)
                return;
            // Header-position notification as in the other dialog methods.
            this.adapter.NotifyChanged(this.items.Count(), new Range(this.items.ToList().IndexOf(Item.Header), this.items.ToList().IndexOf(Item.Header)));
            ((TextView)new MaterialAlertDialogBuilder(Activity)
                .SetTitle(this.localizationService.Get($"Views:Dialog:PinInvalid:Title"))
                .SetMessage(this.localizationService.Get($"Views:Dialog:PinInvalid:Message"))
                .SetPositiveButton(this.localizationService.Get($"Views:Dialog:PinInvalid:OkButton"), (s, e) => { })
                .Show()
                .GetButton((int)DialogButtonType.Positive))
                .SetTextColor(this.viewModel.Tenant.HighlightColor.ToColor());
        }

        /// <summary>
        /// The only dialog here whose positive button does more than close the dialog.
        /// </summary>
        private void ShowReauthenticateDialog()
        {
            if (!IsResumed)
                return;
            // Header-position notification as in the other dialog methods.
            this.adapter.NotifyChanged(this.items.Count(), new Range(this.items.ToList().IndexOf(Item.Header), this.items.ToList().IndexOf(Item.Header)));
            ((TextView)new MaterialAlertDialogBuilder(Activity)
                .SetTitle(this.localizationService.Get($"Views:Reauthenticate:Title"))
                .SetMessage(this.localizationService.Get($"Views:Reauthenticate:ShortContent"))
                .SetPositiveButton(this.localizationService.Get($"Views:Reauthenticate:OkButton"), (s, e) =>
                {
                    // Set before navigating, so the view model already carries the flag when the
                    // reauthenticate destination opens.
                    this.viewModel.IsReauthenticatingForPlayback = true;
                    var bundle = new global::Android.OS.Bundle();
                    // The view model's InstanceId goes into the navigation bundle under the key
                    // ListenerInstanceId.
                    bundle.SetValue<string>("ListenerInstanceId", this.viewModel.InstanceId);
                    // The NavController is looked up from the Activity's root nav host and moved
                    // along the episode-to-reauthenticate action via TryNavigate.
                    AndroidX.Navigation.Navigation.FindNavController(this.Activity, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_episode_to_reauthenticate_root, bundle);
                })
                .Show()
                .GetButton((int)DialogButtonType.Positive))
                .SetTextColor(this.viewModel.Tenant.HighlightColor.ToColor());
        }

        /// <summary>
        /// Same pattern as the download-failed dialog, using the PlaybackFailed localization keys.
        /// </summary>
        private void ShowPlaybackFailedDialog()
        {
            if (!IsResumed)
                return;
            // Header-position notification as in the other dialog methods.
            this.adapter.NotifyChanged(this.items.Count(), new Range(this.items.ToList().IndexOf(Item.Header), this.items.ToList().IndexOf(Item.Header)));
            ((TextView)new MaterialAlertDialogBuilder(Activity)
                .SetTitle(this.localizationService.Get($"Views:Dialog:PlaybackFailed:Title"))
                .SetMessage(this.localizationService.Get($"Views:Dialog:PlaybackFailed:Message"))
                .SetPositiveButton(this.localizationService.Get($"Views:Dialog:PlaybackFailed:OkButton"), (s, e) => { })
                .Show()
                .GetButton((int)DialogButtonType.Positive))
                .SetTextColor(this.viewModel.Tenant.HighlightColor.ToColor());
        }
    }
}

/*
 * Maps content items and navigation targets to navigation action ids and argument bundles, and
 * checks whether an existing bundle already points at a given target. Callers pair GetActionId
 * with GetBundle for the same object, and IsTarget later reads back the same keys. Movies,
 * collections, persons and pages share the "IdOrUriId" key, while episodes, seasons and series
 * each use their own key and all go to the single episode action. It also shows localized,
 * non-cancelable error dialogs whose buttons retry the caller's work off the UI thread or sign out
 * and post navigation back to the fragment's view. The remaining methods trigger garbage
 * collection at heap thresholds, color the system bars, and keep the day/night mode in a private
 * preferences file.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Google.Android.Material.Dialog;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Collections;
using PrileFen.App.Common.Services.Vod.Persons;
using PrileFen.App.Common.Services.Vod.Seasons;
using PrileFen.App.Common.Services.Vod.Series;
using PrileFen.App.Common.Services.Vod.Videos;

namespace PrileFen.App.Android.Common.Services.Navigation;

/// <summary>
/// Holds the VOD service for sign-out and authentication checks in dialogs, the localization
/// service for dialog text, and a preferences store used only for the day/night mode.
/// </summary>
public class NavigationService {
    private readonly VodService vodService;
    private readonly LocalizationService localizationService;
    private readonly ISharedPreferences sharedPreferences;

    public NavigationService(Context context, VodService vodService, LocalizationService localizationService) {
        this.vodService = vodService;
        this.localizationService = localizationService;
        // The "navigationservice" file is private to the app; its only key, "DayNightMode", is
        // read and written by GetDayNightMode and SetDayNightMode.
        this.sharedPreferences = context.GetSharedPreferences("navigationservice", FileCreationMode.Private);
    }

    /// <summary>
    /// Episode, season and series share one action, so the destination learns which level was
    /// requested only from the key GetBundle writes. Any other item type throws a ServiceException
    /// of kind UnknownError, which ShowAlert turns into the unknown-error dialog.
    /// </summary>
    public int GetActionId(IContentItem contentItem) {
        return contentItem switch {
            Person => Resource.Id.action_any_to_person,
            Collection => Resource.Id.action_any_to_collection,
            Movie => Resource.Id.action_any_to_movie,
            Episode or Season or Series => Resource.Id.action_any_to_episode,
            _ => throw new ServiceException(ServiceExceptionKind.UnknownError, "Content item not supported.")
        };
    }

    /// <summary>
    /// Writes exactly one id under a key chosen by type. For example, a Movie with Id "m1" gives
    /// {"IdOrUriId": "m1"}, and an Episode with Id "e1" gives {"EpisodeIdOrUriId": "e1"}. The keys
    /// must stay in step with GetBundle(Target) and IsTarget.
    /// </summary>
    public Bundle GetBundle(IContentItem contentItem) {
        Bundle bundle = new();
        switch (contentItem) {
            case Movie movie:
                bundle.SetValue("IdOrUriId", movie.Id);
                break;
            case Person person:
                bundle.SetValue("IdOrUriId", person.Id);
                break;
            case Collection collection:
                bundle.SetValue("IdOrUriId", collection.Id);
                break;
            case Episode episode:
                bundle.SetValue("EpisodeIdOrUriId", episode.Id);
                break;
            case Season season:
                bundle.SetValue("SeasonIdOrUriId", season.Id);
                break;
            case Series series:
                bundle.SetValue("SeriesIdOrUriId", series.Id);
                break;
            default:
                throw new ServiceException(ServiceExceptionKind.UnknownError, "Content item not supported.");
        }
        return bundle;
    }

    /// <summary>
    /// Uses the same id keys as the one-argument overload. When autoPlay is true, it adds
    /// AutoPlayFromLastPosition = true, but only for movies, episodes, seasons and series; persons
    /// and collections ignore the flag. When autoPlay is false, the key is left out instead of
    /// being stored as false.
    /// </summary>
    public Bundle GetBundle(IContentItem contentItem, bool autoPlay) {
        Bundle bundle = new();
        switch (contentItem) {
            case Movie movie:
                if (autoPlay) {
                    bundle.SetValue("AutoPlayFromLastPosition", true);
                }
                bundle.SetValue("IdOrUriId", movie.Id);
                break;
            case Person person:
                bundle.SetValue("IdOrUriId", person.Id);
                break;
            case Collection collection:
                bundle.SetValue("IdOrUriId", collection.Id);
                break;
            case Episode episode:
                if (autoPlay) {
                    bundle.SetValue("AutoPlayFromLastPosition", true);
                }
                bundle.SetValue("EpisodeIdOrUriId", episode.Id);
                break;
            case Season season:
                if (autoPlay) {
                    bundle.SetValue("AutoPlayFromLastPosition", true);
                }
                bundle.SetValue("SeasonIdOrUriId", season.Id);
                break;
            case Series series:
                if (autoPlay) {
                    bundle.SetValue("AutoPlayFromLastPosition", true);
                }
                bundle.SetValue("SeriesIdOrUriId", series.Id);
                break;
            default:
                throw new ServiceException(ServiceExceptionKind.UnknownError, "Content item not supported.");
        }
        return bundle;
    }

    /// <summary>
    /// Same mapping as for content items, plus PageTarget, which goes to the page root action.
    /// Unsupported target types throw rather than fall back to a default screen.
    /// </summary>
    public int GetActionId(Target target) {
        return target switch {
            MovieTarget => Resource.Id.action_any_to_movie,
            SeriesTarget or SeasonTarget or EpisodeTarget => Resource.Id.action_any_to_episode,
            CollectionTarget => Resource.Id.action_any_to_collection,
            PersonTarget => Resource.Id.action_any_to_person,
            PageTarget => Resource.Id.action_any_to_page_root,
            _ => throw new ServiceException(ServiceExceptionKind.UnknownError, "Target not supported.")
        };
    }

    /// <summary>
    /// The title is stored only for PageTarget, and it is stored even when null. Example:
    /// PageTarget "p7" with title "Home" gives {"Title": "Home", "IdOrUriId": "p7"}; a MovieTarget
    /// ignores the title.
    /// </summary>
    public Bundle GetBundle(Target target, string title = null) {
        Bundle bundle = new();
        switch (target) {
            case MovieTarget movieTarget:
                bundle.SetValue("IdOrUriId", movieTarget.IdOrUriId);
                break;
            case SeriesTarget seriesTarget:
                bundle.SetValue("SeriesIdOrUriId", seriesTarget.IdOrUriId);
                break;
            case SeasonTarget seasonTarget:
                bundle.SetValue("SeasonIdOrUriId", seasonTarget.IdOrUriId);
                break;
            case EpisodeTarget episodeTarget:
                bundle.SetValue("EpisodeIdOrUriId", episodeTarget.IdOrUriId);
                break;
            case CollectionTarget collectionTarget:
                bundle.SetValue("IdOrUriId", collectionTarget.IdOrUriId);
                break;
            case PersonTarget personTarget:
                bundle.SetValue("IdOrUriId", personTarget.IdOrUriId);
                break;
            case PageTarget pageTarget:
                bundle.SetValue("Title", title);
                bundle.SetValue("IdOrUriId", pageTarget.IdOrUriId);
                break;
            default:
                throw new ServiceException(ServiceExceptionKind.UnknownError, "Target not supported.");
        }
        return bundle;
    }

    /// <summary>
    /// Reads the same key that GetBundle(Target) writes for each kind, so a bundle built from a
    /// target matches that target. Because four kinds share "IdOrUriId", only the id is compared: a
    /// bundle built from CollectionTarget "x" also satisfies a MovieTarget "x". A missing key
    /// short-circuits to false before any read. Unknown target types return false instead of
    /// throwing.
    /// </summary>
    public bool IsTarget(Target target, Bundle bundle) {
        switch (target) {
            case MovieTarget movieTarget:
                return bundle.ContainsKey("IdOrUriId") && bundle.GetValue<string>("IdOrUriId") == movieTarget.IdOrUriId;
            case SeriesTarget seriesTarget:
                return bundle.ContainsKey("SeriesIdOrUriId") && bundle.GetValue<string>("SeriesIdOrUriId") == seriesTarget.IdOrUriId;
            case SeasonTarget seasonTarget:
                return bundle.ContainsKey("SeasonIdOrUriId") && bundle.GetValue<string>("SeasonIdOrUriId") == seasonTarget.IdOrUriId;
            case EpisodeTarget episodeTarget:
                return bundle.ContainsKey("EpisodeIdOrUriId") && bundle.GetValue<string>("EpisodeIdOrUriId") == episodeTarget.IdOrUriId;
            case CollectionTarget collectionTarget:
                return bundle.ContainsKey("IdOrUriId") && bundle.GetValue<string>("IdOrUriId") == collectionTarget.IdOrUriId;
            case PersonTarget personTarget:
                return bundle.ContainsKey("IdOrUriId") && bundle.GetValue<string>("IdOrUriId") == personTarget.IdOrUriId;
            case PageTarget pageTarget:
                return bundle.ContainsKey("IdOrUriId") && bundle.GetValue<string>("IdOrUriId") == pageTarget.IdOrUriId;
            default:
                return false;
        }
    }

    /// <summary>
    /// Runs a full collection when the Java heap's allocated size exceeds half of its limit, and
    /// otherwise collects only generation 0. Example: with a 512 MB limit, 300 MB allocated is over
    /// 256 MB and triggers a full collection, while 200 MB triggers only the generation-0 pass.
    /// </summary>
    public void FreeViewResources() {
        if (Java.Lang.Runtime.GetRuntime().TotalMemory() > (0.5 * Java.Lang.Runtime.GetRuntime().MaxMemory())) {
            System.GC.Collect();
        } else {
            System.GC.Collect(0);
        }
    }

    /// <summary>
    /// Forces a full collection with no memory check.
    /// </summary>
    public void FreeAllViewResources() {
        System.GC.Collect();
    }

    /// <summary>
    /// Collects only above three quarters of the heap limit, otherwise does nothing. With a 512 MB
    /// limit, the threshold is 384 MB.
    /// </summary>
    public void FreeAllViewResourcesIfNeeded() {
        if (Java.Lang.Runtime.GetRuntime().TotalMemory() > (0.75 * Java.Lang.Runtime.GetRuntime().MaxMemory())) {
            System.GC.Collect();
        }
    }

    /// <summary>
    /// The cast makes null pick the Func&lt;Task&gt; overload; without it, a bare null is ambiguous
    /// between the Action and Func&lt;Task&gt; overloads.
    /// </summary>
    public AlertDialog ShowAlert(Fragment fragment, Color buttonColor, ServiceException exception)
        => ShowAlert(fragment, buttonColor, exception, (Func<Task>?)null);

    /// <summary>
    /// Adapts a synchronous retry to the Func&lt;Task&gt; form. The action runs to completion
    /// inside the lambda, which then returns an already completed task.
    /// </summary>
    public AlertDialog ShowAlert(Fragment fragment, Color buttonColor, ServiceException exception, Action retryAction) {
        return ShowAlert(fragment, buttonColor, exception, async () => { retryAction(); await Task.CompletedTask; });
    }

    /// <summary>
    /// Picks one dialog per exception kind; every kind other than PermissionDenied, NotFound and
    /// UnknownError gets the service-unavailable dialog. Each dialog is shown before it is
    /// returned, and its buttons exist only after Show, which is why button colors are applied
    /// afterwards. Retry callbacks are started with Task.Run and never awaited, so they run off the
    /// UI thread, must post their own UI changes, and any exception they throw is not seen here.
    /// </summary>
    public AlertDialog ShowAlert(Fragment fragment, Color buttonColor, ServiceException exception, Func<Task>? retryAction) {
        switch (exception.Kind) {
            case ServiceExceptionKind.PermissionDenied:
                AlertDialog permissionDeniedDialog = new MaterialAlertDialogBuilder(fragment.Activity!)
                    .SetTitle(this.localizationService.Get("Views:Dialog:PermissionDenied:Title"))
                    .SetMessage(this.localizationService.Get("Views:Dialog:PermissionDenied:Message"))
                    .SetCancelable(false)
                    .SetNegativeButton(this.localizationService.Get("Views:Dialog:PermissionDenied:RetryButton"), (_, _) => {
                        // Retry sits in the negative slot; when no retry is given, this button
                        // only closes the dialog.
                        if (retryAction != null) {
                            _ = Task.Run(async () => await retryAction());
                        }
                    })
                    .SetPositiveButton(this.localizationService.Get("Views:Dialog:PermissionDenied:SignOutButton"), (_, _) => {
                        // Signs out, then returns to the welcome screen. Any exception from
                        // sign-out or navigation is swallowed, so a failed sign-out closes the
                        // dialog without further feedback.
                        _ = Task.Run(async () => {
                            try {
                                await this.vodService.Authentication.SignOutAsync();
                                // The fragment's view is null once its view has been destroyed
                                // while sign-out was running; navigation is then skipped. Post
                                // moves the navigation call from the pool thread back onto the
                                // view's UI thread.
                                View? rootView = fragment.View;
                                if (rootView == null) {
                                    return;
                                }
                                rootView.Post(() => {
                                    AndroidX.Navigation.Navigation
                                        .FindNavController(fragment.Activity!, Resource.Id.nav_host_fragment_root)
                                        .TryNavigate(Resource.Id.action_any_to_welcome);
                                });
                            } catch {
                            }
                        });
                    })
                    .Show();
                // The sign-out button always gets the text_negative resource color, and the
                // caller's color goes to the retry button.
                if (buttonColor != null) {
                    ((TextView)permissionDeniedDialog.GetButton((int)DialogButtonType.Positive)).SetTextColor(fragment.Resources.GetColor(Resource.Color.text_negative));
                    ((TextView)permissionDeniedDialog.GetButton((int)DialogButtonType.Negative)).SetTextColor(buttonColor.ToColor());
                }
                return permissionDeniedDialog;
            case ServiceExceptionKind.NotFound:
                AlertDialog notFoundDialog = new MaterialAlertDialogBuilder(fragment.Activity!)
                    .SetTitle(this.localizationService.Get("Views:Dialog:NotFound:Title"))
                    .SetMessage(this.localizationService.Get("Views:Dialog:NotFound:Message"))
                    .SetCancelable(false)
                    .SetPositiveButton(this.localizationService.Get("Views:Dialog:NotFound:OkButton"), (_, _) => {
                        _ = Task.Run(async () => {
                            try {
                                // An authenticated user is sent to the main screen and anyone else
                                // to welcome. Both branches drop the navigation if the fragment's
                                // view is already gone, and any failure is swallowed.
                                if (await this.vodService.Authentication.IsAuthenticatedAsync()) {
                                    View? rootView = fragment.View;
                                    if (rootView == null) {
                                        return;
                                    }
                                    rootView.Post(() => {
                                        AndroidX.Navigation.Navigation
                                            .FindNavController(fragment.Activity!, Resource.Id.nav_host_fragment_root)
                                            .TryNavigate(Resource.Id.action_any_to_main);
                                    });
                                } else {
                                    View? rootView = fragment.View;
                                    if (rootView == null) {
                                        return;
                                    }
                                    rootView.Post(() => {
                                        AndroidX.Navigation.Navigation
                                            .FindNavController(fragment.Activity!, Resource.Id.nav_host_fragment_root)
                                            .TryNavigate(Resource.Id.action_any_to_welcome);
                                    });
                                }
                            } catch {
                            }
                        });
                    })
                    .Show();
                // Only the single OK button is recolored, because this dialog has no other button.
                if (buttonColor != null) {
                    ((TextView)notFoundDialog.GetButton((int)DialogButtonType.Positive)).SetTextColor(buttonColor.ToColor());
                }
                return notFoundDialog;
            case ServiceExceptionKind.UnknownError:
                AlertDialog unknownDialog = new MaterialAlertDialogBuilder(fragment.Activity!)
                    .SetTitle(this.localizationService.Get("Views:Dialog:UnknownError:Title"))
                    .SetMessage(this.localizationService.Get("Views:Dialog:UnknownError:Message"))
                    .SetCancelable(false)
                    .SetPositiveButton(this.localizationService.Get("Views:Dialog:UnknownError:OkButton"), (_, _) => {
                        // The OK button doubles as retry when a retry is supplied; otherwise it
                        // just closes the dialog.
                        if (retryAction != null) {
                            _ = Task.Run(async () => await retryAction());
                        }
                    })
                    .Show();
                if (buttonColor != null) {
                    ((TextView)unknownDialog.GetButton((int)DialogButtonType.Positive)).SetTextColor(buttonColor.ToColor());
                }
                return unknownDialog;
            // This branch also catches kinds added to ServiceExceptionKind later, so any unlisted
            // kind shows the service-unavailable text.
            default:
                AlertDialog serviceUnavailabeDialog = new MaterialAlertDialogBuilder(fragment.Activity!)
                    .SetTitle(this.localizationService.Get("Views:Dialog:ServiceUnavailable:Title"))
                    .SetMessage(this.localizationService.Get("Views:Dialog:ServiceUnavailable:Message"))
                    .SetCancelable(false)
                    .SetPositiveButton(this.localizationService.Get("Views:Dialog:ServiceUnavailable:OkButton"), (_, _) => {
                        if (retryAction != null) {
                            _ = Task.Run(async () => await retryAction());
                        }
                    })
                    .Show();
                if (buttonColor != null) {
                    ((TextView)serviceUnavailabeDialog.GetButton((int)DialogButtonType.Positive)).SetTextColor(buttonColor.ToColor());
                }
                return serviceUnavailabeDialog;
        }
    }

    /// <summary>
    /// Decides night or day from the night bits of the fragment's current configuration, not from
    /// the stored preference. On API 23 and up, it toggles the light-status-bar flag and the status
    /// bar color; on API 26 and up, it does the same for the navigation bar. Older devices change
    /// only the window background.
    /// </summary>
    public void SetDayNightBar(Fragment fragment) {
        if ((fragment.Resources.Configuration!.UiMode & global::Android.Content.Res.UiMode.NightMask) == global::Android.Content.Res.UiMode.NightYes) {
            fragment.Activity!.Window!.DecorView.SetBackgroundColor(fragment.Resources.GetColor(Resource.Color.background_night));
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M) {
                // Clears just the light-status-bar bit and keeps every other flag, so the status
                // bar icons turn light against the dark night background.
                fragment.Activity!.Window!.DecorView.SystemUiVisibility = fragment.Activity!.Window!.DecorView.SystemUiVisibility & ~(global::Android.Views.StatusBarVisibility)global::Android.Views.SystemUiFlags.LightStatusBar;
                fragment.Activity!.Window!.SetStatusBarColor(fragment.Resources.GetColor(Resource.Color.background_night));
            }
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O) {
                fragment.Activity!.Window!.DecorView.SystemUiVisibility = fragment.Activity!.Window!.DecorView.SystemUiVisibility & ~(global::Android.Views.StatusBarVisibility)global::Android.Views.SystemUiFlags.LightNavigationBar;
                fragment.Activity!.Window!.SetNavigationBarColor(fragment.Resources.GetColor(Resource.Color.background_night));
            }
        } else {
            fragment.Activity!.Window!.DecorView.SetBackgroundColor(fragment.Resources.GetColor(Resource.Color.background_day));
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M) {
                // Sets the bit with OR, keeping other flags, so the icons turn dark against the
                // day background.
                fragment.Activity!.Window!.DecorView.SystemUiVisibility = fragment.Activity!.Window!.DecorView.SystemUiVisibility | (global::Android.Views.StatusBarVisibility)global::Android.Views.SystemUiFlags.LightStatusBar;
                fragment.Activity!.Window!.SetStatusBarColor(fragment.Resources.GetColor(Resource.Color.background_day));
            }
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O) {
                fragment.Activity!.Window!.DecorView.SystemUiVisibility = fragment.Activity!.Window!.DecorView.SystemUiVisibility | (global::Android.Views.StatusBarVisibility)global::Android.Views.SystemUiFlags.LightNavigationBar;
                fragment.Activity!.Window!.SetNavigationBarColor(fragment.Resources.GetColor(Resource.Color.background_day));
            }
        }
    }

    /// <summary>
    /// Applies the same flag clearing as the night branch of SetDayNightBar, but with the dark
    /// background color and no matter which mode is active.
    /// </summary>
    public void SetDarkBar(Fragment fragment) {
        fragment.Activity!.Window!.DecorView.SetBackgroundColor(fragment.Resources.GetColor(Resource.Color.background_dark));
        if (Build.VERSION.SdkInt >= BuildVersionCodes.M) {
            fragment.Activity!.Window!.DecorView.SystemUiVisibility = fragment.Activity!.Window!.DecorView.SystemUiVisibility & ~(global::Android.Views.StatusBarVisibility)global::Android.Views.SystemUiFlags.LightStatusBar;
            fragment.Activity!.Window!.SetStatusBarColor(fragment.Resources.GetColor(Resource.Color.background_dark));
        }
        if (Build.VERSION.SdkInt >= BuildVersionCodes.O) {
            fragment.Activity!.Window!.DecorView.SystemUiVisibility = fragment.Activity!.Window!.DecorView.SystemUiVisibility & ~(global::Android.Views.StatusBarVisibility)global::Android.Views.SystemUiFlags.LightNavigationBar;
            fragment.Activity!.Window!.SetNavigationBarColor(fragment.Resources.GetColor(Resource.Color.background_dark));
        }
    }

    /// <summary>
    /// Returns ModeNightYes both when nothing has been stored yet and when reading the preference
    /// throws.
    /// </summary>
    public int GetDayNightMode() {
        try {
            return this.sharedPreferences.GetInt("DayNightMode", AppCompatDelegate.ModeNightYes);
        } catch {
            return AppCompatDelegate.ModeNightYes;
        }
    }

    /// <summary>
    /// Commit writes synchronously, and a failed write is swallowed. DefaultNightMode is still set
    /// afterwards, so the chosen mode applies to the app's AppCompat activities for this run even
    /// if it was not saved.
    /// </summary>
    public void SetDayNightMode(int dayNightMode) {
        try {
            this.sharedPreferences.Edit()!.PutInt("DayNightMode", dayNightMode).Commit();
        } catch {
        }
        AppCompatDelegate.DefaultNightMode = dayNightMode;
    }
}

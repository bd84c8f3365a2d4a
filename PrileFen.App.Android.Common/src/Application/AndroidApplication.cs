/*
 * Builds the app-wide service container once, when Android creates the process's Application
 * object. The build registers configuration, option objects and singleton services, and passes the
 * storage folders and cellular availability in through those options. The download folders are
 * created while the container is built, and cellular availability is read only at that moment.
 * Once `Services` is assigned, the saved day/night mode is applied again and downloads are
 * restored, so both steps depend on the container already existing.
 */
using Android.App;
using Android.Gms.Cast.Framework;
using PrileFen.App.Android.Common.Services.Downloads;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Playback;
using PrileFen.App.Android.Common.Services.Storage;
using PrileFen.App.Common.Application;
using PrileFen.App.Common.Resources;
using PrileFen.App.Common.Services.Storage;
using PrileFen.App.Common.Services.Vod;
using Java.IO;
using Java.Lang;
using Microsoft.Extensions.DependencyInjection;
using File = Java.IO.File;

namespace PrileFen.App.Android.Common.Application;

public class AndroidApplication : global::Android.App.Application
{
    /// <summary>
    /// JNI constructor that the Android runtime uses to build the managed peer for the Java-side
    /// Application object.
    /// </summary>
    public AndroidApplication(IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

    /// <summary>
    /// Stays null until `OnCreate` assigns it, so nothing may read it before the application has
    /// been created.
    /// </summary>
    public ApplicationServices Services { get; private set; } = null!;


    public override void OnCreate() {
        base.OnCreate();

        this.Services = ApplicationServices.Build(serviceCollection => {
            serviceCollection.AddSingleton(this.GetType().Assembly.CreateJsonConfiguration("Configuration"));
            serviceCollection.AddSingleton(new VodServiceOptions {
                ClientKind = ClientKind.MobileApp
            });

            serviceCollection.AddSingleton(this.ApplicationContext!);
            serviceCollection.AddSingleton(new ImagingServiceOptions {
                CacheDirectory = this.CacheDir!
            });

            // Creates the folder before registration so the downloads options always point at an
            // existing path; the result of `Mkdirs` is not checked.
            var downloadMediaMetadataDirectory = new File(this.FilesDir!.AbsolutePath, "download-metadata");
            if (!downloadMediaMetadataDirectory.Exists()) {
                downloadMediaMetadataDirectory.Mkdirs();
            }

            var downloadsInternalDirectory = new File(this.FilesDir!.AbsolutePath, "downloads");
            if (!downloadsInternalDirectory.Exists()) {
                downloadsInternalDirectory.Mkdirs();
            }

            // Stays null when no suitable removable volume is found, and `DownloadsServiceOptions`
            // then gets a null external directory.
            File? downloadsExternalDirectory = null;
            var externalFilesDirectories = this.GetExternalFilesDirs(null)?.ToList();
            if (externalFilesDirectories is not null) {
                foreach (var externalDirectory in externalFilesDirectories) {
                    // Accepts only a mounted, non-emulated, removable volume. The loop stops at
                    // the first volume that matches, whether its downloads folder already existed
                    // or had to be made.
                    if (externalDirectory is not null && global::Android.OS.Environment.GetExternalStorageState(externalDirectory) == global::Android.OS.Environment.MediaMounted && !global::Android.OS.Environment.InvokeIsExternalStorageEmulated(externalDirectory) && global::Android.OS.Environment.InvokeIsExternalStorageRemovable(externalDirectory)) {
                        downloadsExternalDirectory = new File(externalDirectory.AbsolutePath, "downloads");
                        if (downloadsExternalDirectory.Exists()) {
                            break;
                        }

                        downloadsExternalDirectory.Mkdirs();
                        break;
                    }
                }
            }

            // Read only once, at startup: `CanEnableCellularDownloads` is false when there is no
            // connectivity manager, no mobile network info, or the mobile network is not
            // available.
            var cellularNetwork = (this.GetSystemService(global::Android.Content.Context.ConnectivityService) as global::Android.Net.ConnectivityManager)?.GetNetworkInfo(global::Android.Net.ConnectivityType.Mobile);

            serviceCollection.AddSingleton(new DownloadsServiceOptions {
                MetadataDirectory = downloadMediaMetadataDirectory,
                InternalDownloadsDirectory = downloadsInternalDirectory,
                ExternalDownloadsDirectory = downloadsExternalDirectory,
                CanEnableCellularDownloads = cellularNetwork is not null && cellularNetwork.IsAvailable
            });

            serviceCollection.AddSingleton<IStorageService, StorageService>();
            serviceCollection.AddSingleton<ImagingService>();
            serviceCollection.AddSingleton<NavigationService>();
            serviceCollection.AddSingleton<VideoPlaybackService>();
            serviceCollection.AddSingleton<DownloadsService>();
        });

        // Must come after `Build`, because `Services` is only assigned there; it applies the
        // stored day/night mode again by passing it back in.
        var navigationService = this.Services.Get<NavigationService>();
        navigationService.SetDayNightMode(navigationService.GetDayNightMode());

        // Runs last, so `DownloadsService` resolves with every option and folder registered above.
        this.Services.Get<DownloadsService>().RestoreDownloads();
    }
}

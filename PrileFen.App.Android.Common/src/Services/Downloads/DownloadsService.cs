/*
 * Keeps one list of offline video downloads in step with ExoPlayer download managers: one for
 * internal storage and, when an external directory is configured, a second for external storage.
 * Changes to that list are posted to a serial action block, so manager callbacks, the five-second
 * polling timer and the public commands apply their edits one after another. Each download's
 * display data and DRM license travel as JSON inside the ExoPlayer request payload and are rebuilt
 * from it whenever a manager reports a change. Settings and playback positions are read from and
 * written to the storage service under fixed keys.
 */
using Android.Content;
using Android.Net;
using Android.OS;
using AndroidX.Fragment.App;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Database;
using Com.Google.Android.Exoplayer2.Drm;
using Com.Google.Android.Exoplayer2.Offline;
using Com.Google.Android.Exoplayer2.Scheduler;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.Upstream;
using Com.Google.Android.Exoplayer2.Upstream.Cache;
using PrileFen.App.Android.Common.Services.Downloads.Models;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Storage;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Videos;
using Java.IO;
using Java.Lang;
using Java.Util.Concurrent;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks.Dataflow;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;
using PrileFen.App.Android.Common.Offline;
using Task = System.Threading.Tasks.Task;

namespace PrileFen.App.Android.Common.Services.Downloads
{
    public class DownloadsService
    {
        /// <summary>
        /// Stop reason this class writes when pausing. UpdateDownload reads a stopped record with
        /// exactly this reason as Paused, and a stopped record with any other reason as still
        /// downloading.
        /// </summary>
        private const int PauseStopReason = 1;

        private readonly DownloadsServiceOptions options;
        /// <summary>
        /// Single-worker queue that serializes every read-modify-write of Downloads. The delegate
        /// awaits each posted function, so an async job holds the queue until its task completes.
        /// The job StartDownloadAsync posts makes settings, prepare, license and HTTP calls, and
        /// later posts wait behind all of them.
        /// </summary>
        private readonly ActionBlock<Func<Task>> downloadsActionBlock = new ActionBlock<Func<Task>>(async action => await action.Invoke(), new ExecutionDataflowBlockOptions { MaxDegreeOfParallelism = 1 });
        /// <summary>
        /// Polling timer. Every manager callback and RestoreDownloads arm it, and each tick
        /// switches it off again once no entry is in the Downloading state.
        /// </summary>
        private readonly Timer updateTimer;
        private readonly IDatabaseProvider internalDownloadDatabaseProvider;
        private readonly IDatabaseProvider externalDownloadDatabaseProvider;
        private readonly Context context;
        private readonly VodService vodService;
        private readonly IStorageService storageService;
        private readonly ImagingService imagingService;
        private readonly DefaultHttpDataSource.Factory dataSourceFactory;
        /// <summary>
        /// Set on the first pruning pass, so the stored playback positions are requested only once
        /// per instance.
        /// </summary>
        private bool arePlaybackPositionsLoaded = false;

        public DownloadsService(DownloadsServiceOptions options, Context context, VodService vodService, IStorageService storageService, ImagingService imagingService)
        {
            this.options = options;
            this.context = context;
            this.vodService = vodService;
            this.storageService = storageService;
            this.imagingService = imagingService;
            this.Downloads = new LazyList<Download>();
            this.dataSourceFactory = new DefaultHttpDataSource.Factory();
            // One HTTP factory with this user agent is shared by both managers, the
            // DownloadHelper, the DRM callback and the offline license helper.
            this.dataSourceFactory.SetUserAgent(Com.Google.Android.Exoplayer2.Util.Util.GetUserAgent(context, "ExoPlayer"));
            // Half the processor count, rounded up, so it is at least one. For example, 8 cores
            // give 4, 3 cores give Ceiling(1.5) = 2, and 1 core gives 1. Each manager gets its own
            // pool of this size.
            int threadCount = (int)System.Math.Ceiling(Java.Lang.Runtime.GetRuntime().AvailableProcessors() / 2d);

            this.internalDownloadDatabaseProvider = new InternalDatabaseProvider(context);
            // NoOpCacheEvictor never evicts by size, so downloaded segments stay in this directory
            // until a download is removed.
            this.InternalDownloadCache = new SimpleCache(this.options.InternalDownloadsDirectory, new NoOpCacheEvictor(), this.internalDownloadDatabaseProvider);
            // At most three downloads run at once per manager. With an external manager present,
            // up to six run in total.
            this.InternalDownloadManager = new DownloadManager(this.context, this.internalDownloadDatabaseProvider, this.InternalDownloadCache, this.dataSourceFactory, Executors.NewFixedThreadPool(threadCount))
            {
                MaxParallelDownloads = 3
            };
            // Per-download events refresh just that entry, and manager-wide events rescan both
            // indexes. Both kinds re-arm the timer, so progress keeps being polled while anything
            // is active.
            this.InternalDownloadManager.AddListener(new DownloadManagerListener
            {
                DownloadChangedHandler = download =>
                {
                    this.UpdateDownload(download);
                    this.updateTimer.Enabled = true;
                },
                DownloadsChangedHandler = () =>
                {
                    this.UpdateDownloads();
                    this.updateTimer.Enabled = true;
                }
            });

            // The external manager and cache exist only when an external directory is configured.
            // Every later use checks the manager for null first.
            if (this.options.ExternalDownloadsDirectory != null)
            {
                this.externalDownloadDatabaseProvider = new ExternalDatabaseProvider(context);
                this.ExternalDownloadCache = new SimpleCache(this.options.ExternalDownloadsDirectory, new NoOpCacheEvictor(), this.externalDownloadDatabaseProvider);
                this.ExternalDownloadManager = new DownloadManager(this.context, this.externalDownloadDatabaseProvider, this.ExternalDownloadCache, this.dataSourceFactory, Executors.NewFixedThreadPool(threadCount))
                {
                    MaxParallelDownloads = 3
                };
                this.ExternalDownloadManager.AddListener(new DownloadManagerListener
                {
                    DownloadChangedHandler = download =>
                    {
                        this.UpdateDownload(download);
                        this.updateTimer.Enabled = true;
                    },
                    DownloadsChangedHandler = () =>
                    {
                        this.UpdateDownloads();
                        this.updateTimer.Enabled = true;
                    }
                });
            }

            // Applies the stored cellular choice in the background once settings load. The choice
            // has already been masked by CanEnableCellularDownloads. Requirements.Network allows
            // any connection, while NetworkUnmetered limits downloads to unmetered networks.
            Task.Run(async () =>
            {
                DownloadSettings downloadSettings = await this.GetDownloadSettingsAsync();

                if (downloadSettings.AreCellularDownloadsEnabled)
                {
                    this.InternalDownloadManager.Requirements = new Requirements(Requirements.Network);

                    if (this.ExternalDownloadManager != null)
                    {
                        this.ExternalDownloadManager.Requirements = new Requirements(Requirements.Network);
                    }
                }
                else
                {
                    this.InternalDownloadManager.Requirements = new Requirements(Requirements.NetworkUnmetered);

                    if (this.ExternalDownloadManager != null)
                    {
                        this.ExternalDownloadManager.Requirements = new Requirements(Requirements.NetworkUnmetered);
                    }
                }
            });

            // Interval in milliseconds, so a running download is rescanned every five seconds.
            this.updateTimer = new Timer(5000d);
            this.updateTimer.Elapsed += (s, e) =>
            {
                this.UpdateDownloads();
                // Queued, stopped-but-not-paused and restarting records are all mapped to
                // Downloading, so they keep polling alive too. The check reads the list before the
                // refresh just posted has run, so it reflects the previous pass.
                this.updateTimer.Enabled = this.Downloads.Any(d => d.State == DownloadState.Downloading);
            };
        }

        /// <summary>
        /// Adapts the Java listener interface to two delegates. Events about a single download go
        /// to DownloadChangedHandler, and manager-wide events go to DownloadsChangedHandler.
        /// </summary>
        private class DownloadManagerListener : Java.Lang.Object, DownloadManager.IListener
        {
            public Action<Com.Google.Android.Exoplayer2.Offline.Download> DownloadChangedHandler { get; set; }
            public Action DownloadsChangedHandler { get; set; }

            public void OnDownloadChanged(DownloadManager downloadManager, Com.Google.Android.Exoplayer2.Offline.Download download, Java.Lang.Exception finalException)
            {
                this.DownloadChangedHandler?.Invoke(download);
            }

            /// <summary>
            /// Removal goes through the same per-download handler, so UpdateDownload decides from
            /// the reported state whether the entry leaves the list.
            /// </summary>
            public void OnDownloadRemoved(DownloadManager downloadManager, Com.Google.Android.Exoplayer2.Offline.Download download)
            {
                this.DownloadChangedHandler?.Invoke(download);
            }

            /// <summary>
            /// The remaining callbacks carry no single download, so each triggers a full rescan
            /// instead.
            /// </summary>
            public void OnDownloadsPausedChanged(DownloadManager downloadManager, bool downloadsPaused)
            {
                this.DownloadsChangedHandler?.Invoke();
            }

            public void OnIdle(DownloadManager downloadManager)
            {
                this.DownloadsChangedHandler?.Invoke();
            }

            public void OnInitialized(DownloadManager downloadManager)
            {
                this.DownloadsChangedHandler?.Invoke();
            }

            public void OnRequirementsStateChanged(DownloadManager downloadManager, Requirements requirements, int notMetRequirements)
            {
                this.DownloadsChangedHandler?.Invoke();
            }

            public void OnWaitingForRequirementsChanged(DownloadManager downloadManager, bool waitingForRequirements)
            {
                this.DownloadsChangedHandler?.Invoke();
            }
        }

        public DownloadManager InternalDownloadManager { get; private set; }
        public DownloadManager ExternalDownloadManager { get; private set; }
        public SimpleCache InternalDownloadCache { get; private set; }
        public SimpleCache ExternalDownloadCache { get; private set; }
        public LazyList<Download> Downloads { get; private set; }

        /// <summary>
        /// Merges one manager record into Downloads. It rebuilds the entry's fields from the JSON
        /// payload, maps the ExoPlayer state to a DownloadState and progress, then appends,
        /// replaces or drops the entry. The payload is decoded on the caller's thread before
        /// posting, so a malformed payload throws to the caller rather than into the posted job's
        /// catch.
        /// </summary>
        private void UpdateDownload(Com.Google.Android.Exoplayer2.Offline.Download offlineDownload)
        {
            DownloadMetadata downloadMetadata = JsonConvert.DeserializeObject<DownloadMetadata>(Encoding.UTF8.GetString(offlineDownload.Request.Data.ToArray()));
            this.downloadsActionBlock.Post(() =>
            {
                try
                {
                    // The request id is the Guid assigned in StartDownloadAsync, so it matches the
                    // entry created there.
                    Download download = this.Downloads.FirstOrDefault(d => d.Id == offlineDownload.Request.Id);
                    bool isNew = false;

                    // A record not yet in the list, for example after an app restart, gets a fresh
                    // entry that is appended below.
                    if (download == null)
                    {
                        isNew = true;
                        download = new Download
                        {
                            Id = offlineDownload.Request.Id
                        };
                    }

                    download.IsExternal = downloadMetadata.IsExternal;
                    download.ContentItemId = downloadMetadata.ContentItemId;
                    download.ExpirationDateTime = downloadMetadata.ExpirationDateTime;
                    download.IndicatorSubtitle = downloadMetadata.IndicatorSubtitle;
                    download.IndicatorTitle = downloadMetadata.IndicatorTitle;
                    download.Summary = downloadMetadata.Summary;
                    // The path is rebuilt from the id using the same {id}.jpg name
                    // StartDownloadAsync writes the thumbnail under.
                    download.ThumbnailUri = !downloadMetadata.HasThumbnail ? null : global::Android.Net.Uri.FromFile(new Java.IO.File(this.options.MetadataDirectory, $"{download.Id}.jpg"));
                    download.Title = downloadMetadata.Title;
                    // The payload stores runtime as whole seconds.
                    download.Runtime = System.TimeSpan.FromSeconds(downloadMetadata.Runtime);
                    download.DownloadRequest = offlineDownload.Request;
                    // The license bytes were stored as Base64 text in the JSON payload.
                    download.License = downloadMetadata.License == null ? null : System.Convert.FromBase64String(downloadMetadata.License);

                    if (offlineDownload.State == Com.Google.Android.Exoplayer2.Offline.Download.StateCompleted)
                    {
                        download.State = DownloadState.Downloaded;
                        download.Progress = null;
                    }

                    if (offlineDownload.State == Com.Google.Android.Exoplayer2.Offline.Download.StateDownloading)
                    {
                        download.State = DownloadState.Downloading;
                        // Percent becomes a 0 to 1 fraction, clamped at both ends. For example,
                        // 42.5 gives 0.425, an unknown percentage reported as a negative number
                        // gives 0, and anything over 100 gives 1.
                        download.Progress = System.Math.Min(1, System.Math.Max(0, offlineDownload.PercentDownloaded / 100d));
                    }

                    if (offlineDownload.State == Com.Google.Android.Exoplayer2.Offline.Download.StateFailed)
                    {
                        download.State = DownloadState.Failed;
                        download.Progress = null;
                    }

                    if (offlineDownload.State == Com.Google.Android.Exoplayer2.Offline.Download.StateQueued)
                    {
                        // Queued records are shown as downloading. Each one also prompts the
                        // matching service to resume, and a failed resume request is ignored.
                        download.State = DownloadState.Downloading;
                        download.Progress = System.Math.Min(1, System.Math.Max(0, offlineDownload.PercentDownloaded / 100d));

                        try
                        {
                            if (downloadMetadata.IsExternal)
                            {
                                DownloadService.SendResumeDownloads(this.context, Java.Lang.Class.FromType(typeof(ExternalDownloadService)), false);
                            }
                            else
                            {
                                DownloadService.SendResumeDownloads(this.context, Java.Lang.Class.FromType(typeof(InternalDownloadService)), false);
                            }
                        }
                        catch
                        {

                        }
                    }

                    if (offlineDownload.State == Com.Google.Android.Exoplayer2.Offline.Download.StateStopped)
                    {
                        if (offlineDownload.StopReason == PauseStopReason)
                        {
                            download.State = DownloadState.Paused;
                            download.Progress = System.Math.Min(1, System.Math.Max(0, offlineDownload.PercentDownloaded / 100d));
                        } 
                        else
                        {
                            // A stop for any reason other than the pause reason is still presented
                            // as an active download.
                            download.State = DownloadState.Downloading;
                            download.Progress = System.Math.Min(1, System.Math.Max(0, offlineDownload.PercentDownloaded / 100d));
                        }
                    }

                    if (offlineDownload.State == Com.Google.Android.Exoplayer2.Offline.Download.StateRestarting)
                    {
                        download.State = DownloadState.Downloading;
                        download.Progress = System.Math.Min(1, System.Math.Max(0, offlineDownload.PercentDownloaded / 100d));
                    }

                    bool isRemoved = false;

                    // A record being removed is never added, even if it was not in the list. It is
                    // filtered out by id instead.
                    if (offlineDownload.State == Com.Google.Android.Exoplayer2.Offline.Download.StateRemoving)
                    {
                        isNew = false;
                        isRemoved = true;
                    }

                    if (isNew)
                    {
                        // Grows the list by one and writes the entry into the new last slot, so
                        // records found by a rescan appear at the end.
                        this.Downloads.SetCount(this.Downloads.Count + 1);
                        this.Downloads.SetRange(this.Downloads.Count - 1, new List<Download>() { download });
                    }
                    else if (isRemoved)
                    {
                        List<Download> newDownloads = this.Downloads.Where(d => d.Id != download.Id).ToList();
                        this.Downloads.SetCount(newDownloads.Count);
                        this.Downloads.SetRange(0, newDownloads);
                    }
                    else
                    {
                        // The entry is the object found above, so IndexOf locates it and its slot
                        // is rewritten with the updated fields.
                        this.Downloads.SetRange(this.Downloads.IndexOf(download), new List<Download>() { download });
                    }

                    return Task.CompletedTask;
                }
                catch
                {
                    return Task.CompletedTask;
                }
            });
        }

        /// <summary>
        /// Rescans both managers' indexes, posts a per-record update for each record and collects
        /// every id seen. The final posted job runs after all those updates because the queue is
        /// serial. It then drops entries whose id appears in neither index. If a cursor throws, the
        /// scan ends silently, but jobs already posted still run.
        /// </summary>
        private void UpdateDownloads()
        {
            try
            {
                List<string> existingDownloadIds = new List<string>();
                IDownloadCursor downloadCursor = this.InternalDownloadManager.DownloadIndex.GetDownloads();

                if (downloadCursor.MoveToFirst())
                {
                    // Collected across the whole cursor, so one resume request is sent per manager
                    // per scan however many records are queued.
                    bool needResumeDownload = false;

                    do
                    {
                        existingDownloadIds.Add(downloadCursor.Download.Request.Id);
                        this.UpdateDownload(downloadCursor.Download);

                        if (downloadCursor.Download.State == Com.Google.Android.Exoplayer2.Offline.Download.StateQueued)
                        {
                            needResumeDownload = true;
                        }
                    } while (downloadCursor.MoveToNext());

                    if (needResumeDownload)
                    {
                        this.downloadsActionBlock.Post(() =>
                        {
                            try
                            {
                                DownloadService.SendResumeDownloads(this.context, Java.Lang.Class.FromType(typeof(InternalDownloadService)), false);
                                return Task.CompletedTask;
                            }
                            catch
                            {
                                return Task.CompletedTask;
                            }
                        });
                    }
                }

                // Closed before the cursor variable is reused for the external index.
                downloadCursor.Close();

                if (this.ExternalDownloadManager != null)
                {
                    downloadCursor = this.ExternalDownloadManager.DownloadIndex.GetDownloads();

                    if (downloadCursor.MoveToFirst())
                    {
                        bool needResumeDownload = false;

                        do
                        {
                            existingDownloadIds.Add(downloadCursor.Download.Request.Id);
                            this.UpdateDownload(downloadCursor.Download);

                            if (downloadCursor.Download.State == Com.Google.Android.Exoplayer2.Offline.Download.StateQueued)
                            {
                                needResumeDownload = true;
                            }
                        } while (downloadCursor.MoveToNext());

                        if (needResumeDownload)
                        {
                            this.downloadsActionBlock.Post(() =>
                            {
                                try
                                {
                                    DownloadService.SendResumeDownloads(this.context, Java.Lang.Class.FromType(typeof(ExternalDownloadService)), false);
                                    return Task.CompletedTask;
                                }
                                catch
                                {
                                    return Task.CompletedTask;
                                }
                            });
                        }
                    }

                    downloadCursor.Close();
                }

                this.downloadsActionBlock.Post(() =>
                {
                    try
                    {
                        // The id list is complete by now, so any entry whose download no longer
                        // exists in either manager is pruned.
                        List<Download> newDownloads = this.Downloads.Where(d => existingDownloadIds.Contains(d.Id)).ToList();
                        this.Downloads.SetCount(newDownloads.Count);
                        this.Downloads.SetRange(0, newDownloads);

                        // Only the first pruning pass loads positions. The assignment is posted
                        // back into the queue so it does not race with other list edits.
                        if (!this.arePlaybackPositionsLoaded)
                        {
                            this.arePlaybackPositionsLoaded = true;

                            Task.Run(async () =>
                            {
                                Dictionary<string, long?> downloadPlaybackPositions = await this.storageService.GetValueAsync<Dictionary<string, long?>>("DownloadPlaybackPositions");

                                this.downloadsActionBlock.Post(() =>
                                {
                                    try
                                    {
                                        foreach (Download download in this.Downloads)
                                        {
                                            // Entries without a stored position keep their current
                                            // value. If the storage call returns null, the lookup
                                            // throws into the catch and positions stay unset.
                                            if (downloadPlaybackPositions.ContainsKey(download.Id))
                                            {
                                                download.StartPlaybackPosition = downloadPlaybackPositions[download.Id];
                                            }
                                        }

                                        // Writes the whole list back over itself from index 0, the
                                        // same way other updates publish changed entries.
                                        this.Downloads.SetRange(0, this.Downloads);
                                        return Task.CompletedTask;
                                    }
                                    catch
                                    {
                                        return Task.CompletedTask;
                                    }
                                });
                            });
                        }

                        return Task.CompletedTask;
                    }
                    catch
                    {
                        return Task.CompletedTask;
                    }
                });
            }
            catch
            {

            }
        }

        /// <summary>
        /// Only arms the timer. The first full rescan happens on its first tick, five seconds
        /// later.
        /// </summary>
        public void RestoreDownloads()
        {
            this.updateTimer.Enabled = true;
        }

        /// <summary>
        /// Combines stored preferences with what the device allows now, so callers see the
        /// effective settings rather than the raw stored ones.
        /// </summary>
        public async Task<DownloadSettings> GetDownloadSettingsAsync()
        {
            Models.DownloadSettings storedDownloadSettings = null;

            try
            {
                storedDownloadSettings = await this.storageService.GetValueAsync<Models.DownloadSettings>("DownloadSettings");
            }
            catch
            {

            }

            // Used when nothing is stored or the read failed: external storage preferred, cellular
            // off and a maximum bitrate of 9999.
            if (storedDownloadSettings == null)
            {
                storedDownloadSettings = new Models.DownloadSettings
                {
                    IsExternalStorageUsed = true,
                    AreCellularDownloadsEnabled = false,
                    MaximumVideoBitrate = 9999
                };
            }

            // External storage counts only when a directory is configured and its storage reports
            // MediaMounted. An unmounted card makes the stored preference read as false.
            bool canUseExternalStorage = this.options.ExternalDownloadsDirectory != null && global::Android.OS.Environment.GetExternalStorageState(this.options.ExternalDownloadsDirectory) == global::Android.OS.Environment.MediaMounted;

            return new DownloadSettings()
            {
                CanEnableCellularDownloads = this.options.CanEnableCellularDownloads,
                AreCellularDownloadsEnabled = this.options.CanEnableCellularDownloads && storedDownloadSettings.AreCellularDownloadsEnabled,
                CanUseExternalStorage = canUseExternalStorage,
                IsExternalStorageUsed = canUseExternalStorage && storedDownloadSettings.IsExternalStorageUsed,
                FreeInternalStorage = this.options.InternalDownloadsDirectory.AbsoluteFile.FreeSpace,
                FreeExternalStorage = !canUseExternalStorage ? null : this.options.ExternalDownloadsDirectory.AbsoluteFile.FreeSpace,
                VideoQuality = (VideoQuality)storedDownloadSettings.MaximumVideoBitrate
            };
        }

        /// <summary>
        /// Persists the user's raw choices, then applies the network requirement to both managers
        /// right away. GetDownloadSettingsAsync later masks the stored values with what the device
        /// allows.
        /// </summary>
        public async Task UpdateDownloadSettingsAsync(DownloadSettingsUpdate downloadSettingsUpdate)
        {
            await this.storageService.SetValueAsync("DownloadSettings", new Models.DownloadSettings
            {
                IsExternalStorageUsed = downloadSettingsUpdate.IsExternalStorageUsed,
                AreCellularDownloadsEnabled = downloadSettingsUpdate.AreCellularDownloadsEnabled,
                MaximumVideoBitrate = (int)downloadSettingsUpdate.VideoQuality
            });

            if (downloadSettingsUpdate.AreCellularDownloadsEnabled)
            {
                this.InternalDownloadManager.Requirements = new Requirements(Requirements.Network);

                if (this.ExternalDownloadManager != null)
                {
                    this.ExternalDownloadManager.Requirements = new Requirements(Requirements.Network);
                }
            }
            else
            {
                this.InternalDownloadManager.Requirements = new Requirements(Requirements.NetworkUnmetered);

                if (this.ExternalDownloadManager != null)
                {
                    this.ExternalDownloadManager.Requirements = new Requirements(Requirements.NetworkUnmetered);
                }
            }
        }

        /// <summary>
        /// Starts or reuses a download for a content item and returns its entry, or null when the
        /// stream cannot be prepared. The work is posted to the serial queue, and the result comes
        /// back through a TaskCompletionSource. An exception inside the job reaches the caller
        /// through TrySetException.
        /// </summary>
        public async Task<Download> StartDownloadAsync(Fragment fragment, IContentItem contentItem, SucceededVideoUriResult uriResult)
        {
            TaskCompletionSource<Download> downloadTaskCompletionSource = new TaskCompletionSource<Download>();

            Func<Task> startDownload = async () =>
            {
                // Any non-failed entry for the same item is returned as is, including paused and
                // finished ones, so repeated calls do not queue duplicates.
                Download runningDownload = this.Downloads.FirstOrDefault(d => d.ContentItemId == contentItem.Id && d.State != DownloadState.Failed);

                if (runningDownload != null)
                {
                    downloadTaskCompletionSource.SetResult(runningDownload);
                    return;
                }

                DownloadSettings downloadSettings = await this.GetDownloadSettingsAsync();
                // A failed attempt is cleared out first: its thumbnail file is deleted, it is
                // removed from its manager and dropped from the list. A new entry with a new id
                // then replaces it.
                Download failedDownload = this.Downloads.FirstOrDefault(d => d.ContentItemId == contentItem.Id && d.State == DownloadState.Failed);

                if (failedDownload != null)
                {
                    if (failedDownload.ThumbnailUri != null)
                    {
                        try
                        {
                            new Java.IO.File(failedDownload.ThumbnailUri.Path).Delete();
                        }
                        catch
                        {

                        }
                    }

                    try
                    {
                        if (failedDownload.IsExternal)
                        {
                            DownloadService.SendRemoveDownload(this.context, Java.Lang.Class.FromType(typeof(ExternalDownloadService)), failedDownload.Id, false);
                        }
                        else
                        {
                            DownloadService.SendRemoveDownload(this.context, Java.Lang.Class.FromType(typeof(InternalDownloadService)), failedDownload.Id, false);
                        }
                    }
                    catch
                    {

                    }

                    List<Download> newDownloads = this.Downloads.Where(d => d != failedDownload).ToList();
                    this.Downloads.SetCount(newDownloads.Count);
                    this.Downloads.SetRange(0, newDownloads);
                }

                global::Android.Net.Uri uri = global::Android.Net.Uri.Parse(uriResult.MpegDashUri);
                TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();
                DownloadHelper helper = null;
                DefaultTrackSelector.Parameters parameters = null;

                // Post runs the block on the fragment view's UI thread, where DownloadHelper is
                // created and prepared. A missing view (null) or a rejected post makes the
                // comparison differ from true, and the caller receives null.
                if (fragment.View?.Post(() =>
                {
                    try
                    {
                        parameters = DownloadHelper.GetDefaultTrackSelectorParameters(this.context);
                        // Settings value times 1024. For example, the default 9999 gives a cap of
                        // 10,238,976 bits per second, and 3000 would give 3,072,000.
                        parameters.MaxVideoBitrate = (int)downloadSettings.VideoQuality * 1024;
                        DownloadHelperCallback downloadHelperCallback;

                        if (uriResult.WidevineLicenseServerUri != null)
                        {
                            // A Widevine DRM session manager is built only for protected streams,
                            // so the helper can prepare encrypted content.
                            IExoMediaDrm.IProvider drmSessionManagerProvider = new IExoMediaDrm.AppManagedProvider(FrameworkMediaDrm.NewInstance(C.WidevineUuid));
                            DefaultDrmSessionManager drmSessionManager = new DefaultDrmSessionManager.Builder()
                                .SetUuidAndExoMediaDrmProvider(C.WidevineUuid, drmSessionManagerProvider)
                                .Build(new HttpMediaDrmCallback(string.Empty, this.dataSourceFactory));

                            helper = DownloadHelper.ForMediaItem(MediaItem.FromUri(uri), parameters, new DefaultRenderersFactory(this.context), this.dataSourceFactory, drmSessionManager);
                        }
                        else
                        {
                            helper = DownloadHelper.ForMediaItem(MediaItem.FromUri(uri), parameters, new DefaultRenderersFactory(this.context), this.dataSourceFactory);
                        }

                        downloadHelperCallback = new DownloadHelperCallback
                        {
                            FinishedHandler = (hasSucceeded) => taskCompletionSource.SetResult(hasSucceeded)
                        };

                        // Prepare completes asynchronously. The callback sets the completion
                        // source with true when prepared and false on a prepare error.
                        helper.Prepare(downloadHelperCallback);
                    }
                    catch (System.Exception)
                    {
                        taskCompletionSource.TrySetResult(false);
                    }
                }) != true)
                {
                    taskCompletionSource.TrySetResult(false);
                }

                // The queue stays held during this wait, because this job's task is not yet
                // complete.
                if (!await taskCompletionSource.Task)
                {
                    downloadTaskCompletionSource.SetResult(null);
                    return;
                }

                // Walks every period and renderer to add explicit overrides for non-video tracks.
                // Video selection is left to the parameters, which cap its bitrate.
                for (int i = 0; i < helper.PeriodCount; i++)
                {
                    MappingTrackSelector.MappedTrackInfo mappedTrackInfo = helper.GetMappedTrackInfo(i);

                    for (int j = 0; j < mappedTrackInfo.RendererCount; j++)
                    {
                        if (mappedTrackInfo.GetRendererType(j) != C.TrackTypeVideo)
                        {
                            TrackGroupArray rendererTrackGroups = mappedTrackInfo.GetTrackGroups(j);
                            List<DefaultTrackSelector.SelectionOverride> selectedTracks = new List<DefaultTrackSelector.SelectionOverride>();

                            for (int k = 0; k < rendererTrackGroups.Length; k++)
                            {
                                List<int> trackIndicies = new List<int>();
                                TrackGroup trackGroup = rendererTrackGroups.Get(k);
                                int selectedAdaptiveTrackIndex = -1;
                                int selectedAdaptiveTrackBitrate = 0;

                                for (int l = 0; l < trackGroup.Length; l++)
                                {
                                    Format format = trackGroup.GetFormat(l);

                                    if (mappedTrackInfo.GetTrackSupport(j, k, l) == C.FormatHandled)
                                    {
                                        // Every text track the device can handle is kept.
                                        if (mappedTrackInfo.GetRendererType(j) == C.TrackTypeText)
                                        {
                                            trackIndicies.Add(l);
                                        }

                                        // For audio, keeps the highest-bitrate handled track in
                                        // each group, with later tracks winning ties. For example,
                                        // bitrates 128000, 256000, 256000 select index 2. A track
                                        // reporting -1 fails the test against the initial 0, so a
                                        // group whose handled tracks all report -1 gets no audio
                                        // override.
                                        if (mappedTrackInfo.GetRendererType(j) == C.TrackTypeAudio && format.Bitrate >= selectedAdaptiveTrackBitrate)
                                        {
                                            selectedAdaptiveTrackIndex = l;
                                            selectedAdaptiveTrackBitrate = format.Bitrate;
                                        }
                                    }
                                }

                                if (selectedAdaptiveTrackIndex != -1)
                                {
                                    trackIndicies.Add(selectedAdaptiveTrackIndex);
                                }

                                // Groups with nothing selected add no override, and renderers with
                                // no overrides are left untouched.
                                if (trackIndicies.Any())
                                {
                                    selectedTracks.Add(new DefaultTrackSelector.SelectionOverride(k, trackIndicies.ToArray()));
                                }
                            }

                            if (selectedTracks.Any())
                            {
                                helper.AddTrackSelectionForSingleRenderer(i, j, parameters, selectedTracks);
                            }
                        }
                    }
                }

                // A fresh Guid becomes both the entry id and the ExoPlayer request id that
                // UpdateDownload matches on later. The entry is shown as downloading at 0
                // progress.
                Download download = new Download
                {
                    Id = Guid.NewGuid().ToString(),
                    IsExternal = downloadSettings.IsExternalStorageUsed,
                    ContentItemId = contentItem.Id,
                    Runtime = contentItem.Runtime.GetValueOrDefault(),
                    Title = contentItem.ShortTitle,
                    IndicatorTitle = (contentItem.Indicator as TextIndicator)?.Title,
                    IndicatorSubtitle = (contentItem.Indicator as TextIndicator)?.Subtitle,
                    Summary = contentItem.Summary,
                    ExpirationDateTime = uriResult.ExpirationDateTime,
                    Progress = 0,
                    State = DownloadState.Downloading
                };

                // For protected streams, an offline license is fetched once, for the first format
                // carrying DRM init data. It is then kept with the entry. A failure here throws
                // out of the job to the caller.
                if (uriResult.WidevineLicenseServerUri != null)
                {
                    for (int i = 0; i < helper.PeriodCount; i++)
                    {
                        MappingTrackSelector.MappedTrackInfo mappedTrackInfo = helper.GetMappedTrackInfo(i);

                        for (int j = 0; j < mappedTrackInfo.RendererCount; j++)
                        {
                            TrackGroupArray rendererTrackGroups = mappedTrackInfo.GetTrackGroups(j);

                            for (int k = 0; k < rendererTrackGroups.Length; k++)
                            {
                                TrackGroup trackGroup = rendererTrackGroups.Get(k);

                                for (int l = 0; l < trackGroup.Length; l++)
                                {
                                    Format format = trackGroup.GetFormat(l);

                                    if (format.DrmInitData != null && download.License == null)
                                    {
                                        download.License = OfflineLicenseHelper.NewWidevineInstance(uriResult.WidevineLicenseServerUri, true, this.dataSourceFactory, new IDrmSessionEventListener.EventDispatcher()).DownloadLicense(format);
                                    }
                                }
                            }
                        }
                    }
                }

                // The selected image is streamed into {id}.jpg in the metadata directory through a
                // 1 MiB (1024 × 1024 byte) buffer. Setting ThumbnailUri only after the copy makes
                // HasThumbnail true only when the file was written.
                if (contentItem.ThumbnailImage != null)
                {
                    Java.IO.File thumbnailFile = new Java.IO.File(this.options.MetadataDirectory, $"{download.Id}.jpg");
                    ImageUri currentImageUri = this.imagingService.SelectImageUri(contentItem.ThumbnailImage, 1024, 1024);

                    using (HttpClient httpClient = new HttpClient())
                    {
                        using (System.IO.Stream imageStream = await httpClient.GetStreamAsync(currentImageUri.Uri))
                        {
                            byte[] buffer = new byte[1048576];
                            int readByteCount;

                            using (FileOutputStream fileOutputStream = new FileOutputStream(thumbnailFile))
                            {
                                while ((readByteCount = await imageStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                                {
                                    await fileOutputStream.WriteAsync(buffer, 0, readByteCount);
                                }
                            }

                            download.ThumbnailUri = global::Android.Net.Uri.FromFile(thumbnailFile);
                        }
                    }
                }

                // Everything UpdateDownload needs to rebuild this entry after a restart goes into
                // this payload.
                DownloadMetadata downloadMetadata = new DownloadMetadata
                {
                    IsExternal = download.IsExternal,
                    ContentItemId = download.ContentItemId,
                    Title = download.Title,
                    IndicatorTitle = download.IndicatorTitle,
                    IndicatorSubtitle = download.IndicatorSubtitle,
                    Runtime = (int)download.Runtime.TotalSeconds,
                    Summary = download.Summary,
                    ExpirationDateTime = download.ExpirationDateTime,
                    HasThumbnail = download.ThumbnailUri != null,
                    License = download.License == null ? null : System.Convert.ToBase64String(download.License)
                };

                // The metadata rides inside the request as UTF-8 JSON bytes, which UpdateDownload
                // decodes from Request.Data.
                Com.Google.Android.Exoplayer2.Offline.DownloadRequest downloadRequest = helper.GetDownloadRequest(download.Id, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(downloadMetadata)));
                download.DownloadRequest = downloadRequest;

                // New downloads go to the front of the list. Later updates find the entry by id
                // and replace it in place, so it stays there.
                List<Download> itemsSnapshot = this.Downloads.ToList();
                itemsSnapshot.Insert(0, download);
                this.Downloads.SetCount(itemsSnapshot.Count);
                this.Downloads.SetRange(0, itemsSnapshot);

                if (uriResult.VideoSessionId != null)
                {
                    if (contentItem is Video video)
                    {
                        if (video.Runtime.HasValue)
                        {
                            // Only videos with a known runtime are reported to the playback
                            // tracker for this session.
                            vodService.Events.GetPlaybackTracker(uriResult.VideoSessionId, video.Runtime.Value.TotalSeconds).TrackExternalPlayback();
                        }
                    }
                }

                if (download.IsExternal)
                {
                    // The add is sent with the foreground flag set, unlike the other service
                    // commands here.
                    DownloadService.SendAddDownload(this.context, Java.Lang.Class.FromType(typeof(ExternalDownloadService)), downloadRequest, true);
                }
                else
                {
                    DownloadService.SendAddDownload(this.context, Java.Lang.Class.FromType(typeof(InternalDownloadService)), downloadRequest, true);
                }

                helper.Release();
                // The helper is released once the request has been handed to the service. Then the
                // waiting caller receives the entry.
                downloadTaskCompletionSource.SetResult(download);
            };

            this.downloadsActionBlock.Post(async () =>
            {
                try
                {
                    await startDownload();
                }
                catch (System.Exception e)
                {
                    downloadTaskCompletionSource.TrySetException(e);
                }
            });

            return await downloadTaskCompletionSource.Task;
        }

        /// <summary>
        /// Bridges DownloadHelper's prepare callbacks to a single boolean: true when prepared,
        /// false on error.
        /// </summary>
        private class DownloadHelperCallback : Java.Lang.Object, DownloadHelper.ICallback
        {
            public Action<bool> FinishedHandler { get; set; }

            public void OnPrepared(DownloadHelper helper)
            {
                this.FinishedHandler?.Invoke(true);
            }

            public void OnPrepareError(DownloadHelper helper, IOException e)
            {
                this.FinishedHandler?.Invoke(false);
            }
        }

        /// <summary>
        /// Sets the pause stop reason through the service, which UpdateDownload then reports as
        /// Paused. The entry is then taken out of Downloads. The manager's next change report for
        /// that id re-adds it through UpdateDownload as a new entry at the end.
        /// </summary>
        public void PauseDownload(string id)
        {
            this.downloadsActionBlock.Post(() =>
            {
                try
                {
                    Download download = this.Downloads.FirstOrDefault(d => d.Id == id);

                    if (download == null)
                    {
                        return Task.CompletedTask;
                    }

                    try
                    {
                        if (download.IsExternal)
                        {
                            DownloadService.SendSetStopReason(this.context, Java.Lang.Class.FromType(typeof(ExternalDownloadService)), download.Id, PauseStopReason, false);
                        }
                        else
                        {
                            DownloadService.SendSetStopReason(this.context, Java.Lang.Class.FromType(typeof(InternalDownloadService)), download.Id, PauseStopReason, false);
                        }
                    }
                    catch
                    {

                    }

                    List<Download> newDownloads = this.Downloads.Where(d => d != download).ToList();
                    this.Downloads.SetCount(newDownloads.Count);
                    this.Downloads.SetRange(0, newDownloads);
                    return Task.CompletedTask;
                }
                catch
                {
                    return Task.CompletedTask;
                }
            });
        }

        /// <summary>
        /// Clears the stop reason with StopReasonNone, so the manager may restart the download. As
        /// with pausing, the entry leaves the list until the next change report re-adds it at the
        /// end.
        /// </summary>
        public void ResumeDownload(string id)
        {
            this.downloadsActionBlock.Post(() =>
            {
                try
                {
                    Download download = this.Downloads.FirstOrDefault(d => d.Id == id);

                    if (download == null)
                    {
                        return Task.CompletedTask;
                    }

                    try
                    {
                        if (download.IsExternal)
                        {
                            DownloadService.SendSetStopReason(this.context, Java.Lang.Class.FromType(typeof(ExternalDownloadService)), download.Id, Com.Google.Android.Exoplayer2.Offline.Download.StopReasonNone, false);
                        }
                        else
                        {
                            DownloadService.SendSetStopReason(this.context, Java.Lang.Class.FromType(typeof(InternalDownloadService)), download.Id, Com.Google.Android.Exoplayer2.Offline.Download.StopReasonNone, false);
                        }
                    }
                    catch
                    {

                    }

                    List<Download> newDownloads = this.Downloads.Where(d => d != download).ToList();
                    this.Downloads.SetCount(newDownloads.Count);
                    this.Downloads.SetRange(0, newDownloads);
                    return Task.CompletedTask;
                }
                catch
                {
                    return Task.CompletedTask;
                }
            });
        }

        /// <summary>
        /// Deletes the thumbnail file, asks the owning service to remove the download, and drops
        /// the entry at once. Failures of the file delete or the service request are ignored.
        /// </summary>
        public void CancelDownload(string id)
        {
            this.downloadsActionBlock.Post(() =>
            {
                try
                {
                    Download download = this.Downloads.FirstOrDefault(d => d.Id == id);

                    if (download == null)
                    {
                        return Task.CompletedTask;
                    }

                    if (download.ThumbnailUri != null)
                    {
                        try
                        {

                            new Java.IO.File(download.ThumbnailUri.Path).Delete();
                        }
                        catch
                        {

                        }
                    }

                    try
                    {
                        if (download.IsExternal)
                        {
                            DownloadService.SendRemoveDownload(this.context, Java.Lang.Class.FromType(typeof(ExternalDownloadService)), download.Id, false);
                        }
                        else
                        {
                            DownloadService.SendRemoveDownload(this.context, Java.Lang.Class.FromType(typeof(InternalDownloadService)), download.Id, false);
                        }
                    }
                    catch
                    {

                    }

                    List<Download> newDownloads = this.Downloads.Where(d => d != download).ToList();
                    this.Downloads.SetCount(newDownloads.Count);
                    this.Downloads.SetRange(0, newDownloads);
                    return Task.CompletedTask;
                }
                catch
                {
                    return Task.CompletedTask;
                }
            });
        }

        /// <summary>
        /// Runs the same steps as CancelDownload: thumbnail delete, removal request to the owning
        /// service and list pruning, each failure ignored.
        /// </summary>
        public void RemoveDownload(string id)
        {
            this.downloadsActionBlock.Post(() =>
            {
                try
                {
                    Download download = this.Downloads.FirstOrDefault(d => d.Id == id);

                    if (download == null)
                    {
                        return Task.CompletedTask;
                    }

                    if (download.ThumbnailUri != null)
                    {
                        try
                        {

                            new Java.IO.File(download.ThumbnailUri.Path).Delete();
                        }
                        catch
                        {

                        }
                    }

                    try
                    {
                        if (download.IsExternal)
                        {
                            DownloadService.SendRemoveDownload(this.context, Java.Lang.Class.FromType(typeof(ExternalDownloadService)), download.Id, false);
                        }
                        else
                        {
                            DownloadService.SendRemoveDownload(this.context, Java.Lang.Class.FromType(typeof(InternalDownloadService)), download.Id, false);
                        }
                    }
                    catch
                    {

                    }

                    List<Download> newDownloads = this.Downloads.Where(d => d != download).ToList();
                    this.Downloads.SetCount(newDownloads.Count);
                    this.Downloads.SetRange(0, newDownloads);
                    
                    return Task.CompletedTask;
                }
                catch
                {
                    return Task.CompletedTask;
                }
            });
        }

        /// <summary>
        /// Records where playback stopped for an entry, so a later start can resume from it.
        /// Unknown ids are ignored.
        /// </summary>
        public void PlaybackPositionChanged(string id, long playbackPosition)
        {
            this.downloadsActionBlock.Post(() =>
            {
                try
                {
                    Download download = this.Downloads.FirstOrDefault(d => d.Id == id);

                    if (download == null)
                    {
                        return Task.CompletedTask;
                    }

                    download.StartPlaybackPosition = playbackPosition;
                    // The entry's own slot is rewritten so the new position is published.
                    this.Downloads.SetRange(this.Downloads.IndexOf(download), new List<Download>() { download });

                    Task.Run(async () =>
                    {
                        // Saves the positions of all current entries as one dictionary, replacing
                        // whatever was stored under the key. This runs off the queue, so it reads
                        // the list as it stands at that moment, and failures go unobserved.
                        await this.storageService.SetValueAsync("DownloadPlaybackPositions", this.Downloads.ToDictionary(d => d.Id, d => d.StartPlaybackPosition));
                    });

                    return Task.CompletedTask;
                }
                catch
                {
                    return Task.CompletedTask;
                }
            });
        }
    }
}

/*
 * Android download service for the external downloads. The base DownloadService does the work,
 * taking its DownloadManager from the app-wide DownloadsService. Its PlatformScheduler uses job id
 * 2, while the internal service uses 1, so the two scheduled jobs never replace each other.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Com.Google.Android.Exoplayer2.Offline;
using Com.Google.Android.Exoplayer2.Scheduler;
using PrileFen.App.Android.Common.Application;
using Java.Interop;

namespace PrileFen.App.Android.Common.Offline
{
    [Service(Exported = false, Enabled = true)]
    [IntentFilter(new string[] { ActionRestart }, Categories = new string[]{ Intent.CategoryDefault })]
    public class ExternalDownloadService : DownloadService
    {
        // The exported constructor passes 0 to the Java superclass, so the Java-side constructor
        // matches the C# base(0) call.
        [Export(SuperArgumentsString = "0")]
        public ExternalDownloadService() : base(0)
        { }

        protected override DownloadManager DownloadManager
        {
            get
            {
                // Looked up on every access from the application's service registry, so this
                // service shares the manager owned by DownloadsService instead of creating its
                // own.
                return (Application as AndroidApplication).Services.Get<global::PrileFen.App.Android.Common.Services.Downloads.DownloadsService>().ExternalDownloadManager;
            }
        }

        protected override IScheduler Scheduler
        {
            get
            {
                // A new scheduler object is built on each access; only the job id and context
                // define it.
                return new Com.Google.Android.Exoplayer2.Scheduler.PlatformScheduler(BaseContext, 2);
            }
        }

        protected override Notification GetForegroundNotification(IList<Download> downloads, int notMetRequirements)
        {
            // Throws instead of building a notification. With id 0 given to the base, the service
            // runs without one.
            throw new Java.Lang.UnsupportedOperationException();
        }
    }
}

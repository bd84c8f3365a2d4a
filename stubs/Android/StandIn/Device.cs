// Part of the Android stand-in: the device the host plays. It owns the UI queue (the main looper),
// the device's folders, the shared preferences (kept in memory for the whole host run, so they
// outlive an app restart), the windows on screen and what the app handed to the system (started
// activities, intents, clipboard).
using System.Collections.Concurrent;
using Android.App;
using Android.Content;

namespace Android.StandIn
{
    public sealed class Device
    {
        private static Device current;

        private Device(string folder)
        {
            this.Folder = folder;
            Directory.CreateDirectory(folder);
        }

        /// <summary>The device of this process; created on first use under a temp folder.</summary>
        public static Device Current
        {
            get
            {
                if (current == null)
                {
                    Interlocked.CompareExchange(ref current, new Device(Path.Combine(Path.GetTempPath(), "android-device-" + Environment.ProcessId)), null);
                }
                return current;
            }
        }

        /// <summary>Starts a new device with empty storage under the given folder.</summary>
        public static Device Reset(string folder)
        {
            current = new Device(folder);
            return current;
        }

        public string Folder { get; }

        public string FilesFolder => Path.Combine(this.Folder, "files");

        public string CacheFolder => Path.Combine(this.Folder, "cache");

        public string ExternalFilesFolder => Path.Combine(this.Folder, "external", "files");

        public UiLoop Loop { get; } = new UiLoop();

        public ConcurrentDictionary<string, SharedPreferences> SharedPreferences { get; } = new ConcurrentDictionary<string, SharedPreferences>();

        /// <summary>What the system keeps for the app beyond a restart: databases, started services.</summary>
        public ConcurrentDictionary<string, object> SystemState { get; } = new ConcurrentDictionary<string, object>();

        /// <summary>Windows on screen, bottom first: activities, then dialogs.</summary>
        public List<object> Windows { get; } = new List<object>();

        /// <summary>Intents the app handed to the system (other apps, share sheets, browsers).</summary>
        public List<Intent> SentIntents { get; } = new List<Intent>();

        /// <summary>Short messages shown at the bottom of the screen (snackbars, toasts) since the last look.</summary>
        public List<string> Messages { get; } = new List<string>();

        public string Clipboard { get; set; }

        public Application Application { get; set; }

        public bool IsNightMode { get; set; } = true;

        public Activity TopActivity => this.Windows.OfType<Activity>().LastOrDefault(a => !a.IsFinishing);

        /// <summary>What the system does with an intent: an app activity is started, anything else is handed on.</summary>
        public void StartActivity(Context from, Intent intent, int? requestCode)
        {
            var type = intent.Component?.Type;
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                lock (this.SentIntents)
                {
                    this.SentIntents.Add(intent);
                }
                return;
            }
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.Caller = from as Activity;
            activity.CallerRequestCode = requestCode ?? -1;
            this.Loop.Enqueue(() => this.Launch(activity));
        }

        /// <summary>Puts the activity on top: the one below pauses, the new one runs up to resumed, the one below stops.</summary>
        public void Launch(Activity activity)
        {
            var below = this.TopActivity;
            below?.MoveTo(2);
            this.Windows.Add(activity);
            activity.MoveTo(3);
            below?.MoveTo(1);
        }

        public void FinishActivity(Activity activity)
        {
            activity.MoveTo(2);
            this.Windows.Remove(activity);
            foreach (var dialog in this.Windows.OfType<Dialog>().Where(d => d.Context == activity).ToList())
            {
                this.Windows.Remove(dialog);
            }
            activity.MoveTo(-1);
            if (activity.Caller != null && activity.CallerRequestCode >= 0)
            {
                activity.Caller.DeliverResult(activity.CallerRequestCode, activity.ResultCode, activity.ResultData);
            }
            this.TopActivity?.MoveTo(3);
        }

        /// <summary>A new instance of the activity takes the old one's place (as after a configuration change).</summary>
        public void RecreateActivity(Activity activity)
        {
            var index = this.Windows.IndexOf(activity);
            activity.MoveTo(-1);
            this.Windows.Remove(activity);
            foreach (var dialog in this.Windows.OfType<Dialog>().Where(d => d.Context == activity).ToList())
            {
                this.Windows.Remove(dialog);
            }
            var recreated = (Activity)Activator.CreateInstance(activity.GetType());
            recreated.Intent = activity.Intent;
            this.Windows.Insert(Math.Max(0, Math.Min(index, this.Windows.Count)), recreated);
            recreated.MoveTo(3);
        }

        public void ShowWindow(object window) => this.Windows.Add(window);

        public void HideWindow(object window) => this.Windows.Remove(window);
    }
}

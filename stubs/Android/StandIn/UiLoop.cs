// Part of the Android stand-in: the main looper's queue. Everything the app posts to the UI thread
// (Handler.Post, View.Post, awaits that resume on the UI context) lands here, and the host runs it
// on its own thread with Pump.
using System.Collections.Concurrent;
using System.Diagnostics;

namespace Android.StandIn
{
    public sealed class UiLoop : SynchronizationContext
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        private int delayedCount;

        private Thread thread;

        private volatile bool isSettling;

        public bool IsUiThread => Thread.CurrentThread == this.thread;

        /// <summary>Time of the last piece of work run or posted.</summary>
        public DateTime LastActivity { get; private set; } = DateTime.UtcNow;

        /// <summary>Makes the calling thread the UI thread.</summary>
        public void Attach()
        {
            this.thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(this);
        }

        public override void Post(SendOrPostCallback callback, object state) => this.Enqueue(() => callback(state));

        public override void Send(SendOrPostCallback callback, object state)
        {
            if (this.IsUiThread)
            {
                callback(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            this.Enqueue(() =>
            {
                try
                {
                    callback(state);
                }
                finally
                {
                    done.Set();
                }
            });
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        public void Enqueue(Action action)
        {
            this.LastActivity = DateTime.UtcNow;
            this.queue.Add(action);
        }

        /// <summary>
        /// A turn of a clock that stands for time passing (a download's progress). The time the host
        /// takes to settle after a command is not the user's time: a turn that comes then is dropped.
        /// </summary>
        public void EnqueueClock(Action action)
        {
            if (!this.isSettling)
            {
                this.Enqueue(action);
            }
        }

        public void EnqueueDelayed(Action action, long delayMilliseconds)
        {
            if (delayMilliseconds <= 0)
            {
                this.Enqueue(action);
                return;
            }
            Interlocked.Increment(ref this.delayedCount);
            _ = Task.Delay(TimeSpan.FromMilliseconds(delayMilliseconds)).ContinueWith(_ =>
            {
                this.Enqueue(action);
                Interlocked.Decrement(ref this.delayedCount);
            }, TaskScheduler.Default);
        }

        /// <summary>Runs what is queued now, without waiting.</summary>
        public void RunPending()
        {
            while (this.queue.TryTake(out var action))
            {
                this.Run(action);
            }
        }

        /// <summary>
        /// Runs queued work until the condition holds (checked between pieces of work) or the time is up.
        /// Returns whether the condition held.
        /// </summary>
        public bool PumpUntil(Func<bool> condition, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                this.RunPending();
                if (condition())
                {
                    return true;
                }
                if (watch.Elapsed > timeout)
                {
                    return false;
                }
                if (this.queue.TryTake(out var action, 20))
                {
                    this.Run(action);
                }
            }
        }

        /// <summary>
        /// Runs queued work until nothing has been posted or run for the quiet time (background work
        /// such as HTTP calls ends by posting back), or the time is up; clocks stand still meanwhile.
        /// </summary>
        public void PumpUntilQuiet(TimeSpan quiet, TimeSpan timeout)
        {
            this.isSettling = true;
            try
            {
                this.PumpUntil(() => this.queue.Count == 0 && DateTime.UtcNow - this.LastActivity > quiet, timeout);
            }
            finally
            {
                this.isSettling = false;
            }
        }

        private void Run(Action action)
        {
            this.LastActivity = DateTime.UtcNow;
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(this);
            try
            {
                action();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
                this.LastActivity = DateTime.UtcNow;
            }
        }
    }
}

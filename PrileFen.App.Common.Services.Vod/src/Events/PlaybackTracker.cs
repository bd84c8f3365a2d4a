/*
 * Turns a stream of player samples (a playing flag and a position in seconds) into playback
 * progress, activity, playback-minute and impression events for one video session. Track and
 * TrackFinished only post timestamped samples to an ActionBlock. The block handles samples one at
 * a time and compares each with the previous sample kept in the last* fields. Counted playback
 * time builds up in two counters that fire events every 30 and every 60 seconds. Event sends are
 * started with Task.Run and not awaited, so processing never waits on the network.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace PrileFen.App.Common.Services.Vod.Events
{
    public class PlaybackTracker
    {
        /// <summary>
        /// The minute at which videos of 300 s or longer report their impression.
        /// </summary>
        const int impressionMinutes = 5;

        readonly EventsService eventsService;
        readonly string videoSessionId;
        readonly double runtime;
        readonly ActionBlock<(bool isPlaying, double position, DateTime dateTime)> trackingActionBlock;

        double lastPosition = 0;
        bool lastPlaying = false;
        /// <summary>
        /// MaxValue makes the first sample's elapsed real time hugely negative. A first sample with
        /// a positive position is therefore treated as a jump and only sets the baseline, without
        /// counting time.
        /// </summary>
        DateTime lastProcessingDateTime = DateTime.MaxValue;
        /// <summary>
        /// Seconds of counted playback not yet reported as a playback or impression minute.
        /// </summary>
        double elapsedPlaybackTime = 0;
        /// <summary>
        /// Seconds of counted playback since the last periodic progress and activity send.
        /// </summary>
        double elapsedPlaybackProgressTime = 0;
        int elapsedMinutes = 0;

        internal PlaybackTracker(EventsService eventsService, string videoSessionId, double runtime)
        {
            this.eventsService = eventsService;
            this.videoSessionId = videoSessionId;
            this.runtime = runtime;

            // ActionBlock runs one sample at a time by default, so the mutable fields are never
            // touched concurrently by this delegate.
            trackingActionBlock = new ActionBlock<(bool isPlaying, double position, DateTime dateTime)>(state =>
            {
                try
                {
                    // calculate and adjust playback progress
                    var playbackProgress = Math.Max(0, Math.Min(state.position / runtime, 1));

                    // playback finished
                    if (state.position == -1)
                    {
                        // create playback progress event
                        playbackProgress = Math.Max(0, Math.Min(lastPosition / runtime, 1));
                        // The finish sample carries position -1, so progress is taken from the
                        // last real position. A final playback event is always sent, and the
                        // finally block then stores -1 as the last position.
                        if (playbackProgress > 0)
                        {
                            Task.Run(async () =>
                                await eventsService.SendPlaybackProgressAsync(videoSessionId, playbackProgress, 3)
                            );
                        }

                        Task.Run(async () =>
                            await eventsService.SendPlaybackAsync(videoSessionId, 3)
                        );
                        return;
                    }

                    // position not changed
                    var playbackTime = state.position - lastPosition;
                    // A pause or a backward seek counts no time but still reports the current
                    // progress when it is above zero.
                    if (playbackTime <= 0)
                    {
                        lastPlaying = state.isPlaying;
                        lastPosition = state.position;
                        lastProcessingDateTime = state.dateTime;

                        // create playback progress event
                        if (playbackProgress > 0)
                        {
                            Task.Run(async () =>
                                await eventsService.SendPlaybackProgressAsync(videoSessionId, playbackProgress, 3)
                            );
                        }
                        return;
                    }

                    // position jump (larger than two times real time difference between processing time)
                    var realTime = (state.dateTime - lastProcessingDateTime).TotalSeconds;
                    // For example, if 10 s of real time passed but the position moved 25 s, this
                    // is a forward seek. The new position is taken as the baseline and the
                    // interval is not counted.
                    if (playbackTime > realTime * 2)
                    {
                        lastPlaying = state.isPlaying;
                        lastPosition = state.position;
                        lastProcessingDateTime = state.dateTime;

                        // create playback progress event
                        if (playbackProgress > 0)
                        {
                            Task.Run(async () =>
                                await eventsService.SendPlaybackProgressAsync(videoSessionId, playbackProgress, 3)
                            );
                        }
                        return;
                    }

                    // process playback time
                    if (lastPlaying && state.isPlaying)
                    {
                        // Time is only counted for intervals that ended while playing or in the
                        // sample that stops playback.
                        elapsedPlaybackTime += playbackTime;
                        elapsedPlaybackProgressTime += playbackTime;
                    }
                    // When playback resumes after a pause, progress is reported but the interval
                    // that started paused is not counted.
                    if (!lastPlaying && state.isPlaying)
                    {
                        // create playback progress event
                        if (playbackProgress > 0)
                        {
                            Task.Run(async () =>
                                await eventsService.SendPlaybackProgressAsync(videoSessionId, playbackProgress, 3)
                            );
                        }
                    }
                    if (lastPlaying && !state.isPlaying)
                    {
                        elapsedPlaybackTime += playbackTime;
                        elapsedPlaybackProgressTime += playbackTime;

                        // create playback progress event
                        if (playbackProgress > 0)
                        {
                            Task.Run(async () =>
                                await eventsService.SendPlaybackProgressAsync(videoSessionId, playbackProgress, 3)
                            );
                        }
                    }

                    // send playback progress events
                    if (elapsedPlaybackProgressTime >= 30)
                    {
                        // Every 30 s of counted playback sends progress and an activity event.
                        // SendActivityAsync still applies its own ActiveTimeSpan throttle.
                        elapsedPlaybackProgressTime = 0;

                        // create playback progress event
                        if (playbackProgress > 0)
                        {
                            Task.Run(async () =>
                                await eventsService.SendPlaybackProgressAsync(videoSessionId, playbackProgress, 3)
                            );
                        }

                        // create activity event
                        Task.Run(async () =>
                            await eventsService.SendActivityAsync()
                        );
                    }

                    // send playback or impression events
                    while (elapsedPlaybackTime >= 60)
                    {
                        // update state
                        elapsedPlaybackTime -= 60;
                        // A loop rather than a single check, so a long counted interval can yield
                        // several minutes at once. For example, 130 s gives two minutes with 10 s
                        // left over.
                        elapsedMinutes += 1;

                        // create event

                        // short video, send impression on first minute and normal playback for each other minute
                        if (runtime < 300)
                        {
                            if (elapsedMinutes == 1)
                            {
                                Task.Run(async () =>
                                    await eventsService.SendImpressionAsync(videoSessionId, 3)
                                );
                            }
                            else
                            {
                                Task.Run(async () =>
                                    await eventsService.SendPlaybackAsync(videoSessionId, 3)
                                );
                            }
                        }

                        // normal video, send impression at five-minute mark and normal playback for each other minute
                        else
                        {
                            // For a 10-minute video, minutes 1 to 4 send playback events, minute 5
                            // sends the impression instead, and minutes 6 onward send playback
                            // again.
                            if (elapsedMinutes == impressionMinutes)
                            {
                                Task.Run(async () =>
                                    await eventsService.SendImpressionAsync(videoSessionId, 3)
                                );
                            }
                            else
                            {
                                Task.Run(async () =>
                                    await eventsService.SendPlaybackAsync(videoSessionId, 3)
                                );
                            }
                        }
                    }
                }
                catch
                {
                    // A processing error drops the sample quietly; the finally block still updates
                    // the stored sample so later comparisons continue from it.
                    return;
                }
                finally
                {
                    // update state
                    lastPlaying = state.isPlaying;
                    lastPosition = state.position;
                    lastProcessingDateTime = state.dateTime;
                }
            });
        }

        public void Track(bool isPlaying, double position)
        {
            // The timestamp is taken when the sample is posted, not when it is processed, so
            // queued samples keep their real spacing.
            trackingActionBlock.Post((isPlaying, position, DateTime.UtcNow));
        }

        public void TrackFinished()
        {
            // The finish marker is sent through the block so it is handled after every sample
            // posted before it.
            trackingActionBlock.Post((false, -1, DateTime.UtcNow));
        }

        public void TrackExternalPlayback()
        {
            // This bypasses the block and reports the whole runtime rounded up to minutes; for
            // example, a runtime of 125 s gives Ceiling(2.08) = 3 playback minutes.
            Task.Run(async () =>
                await eventsService.SendExternalPlaybackAsync(videoSessionId, (int)Math.Ceiling(runtime / 60.0), 3)
            );
        }
    }
}

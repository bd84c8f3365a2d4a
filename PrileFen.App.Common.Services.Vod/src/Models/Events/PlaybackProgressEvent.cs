/*
 * Playback progress payload: a fixed Kind string, the video session id and a progress value.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Events
{
    class PlaybackProgressEvent
    {
        public string Kind =>
            "PlaybackProgress";

        public string VideoSessionId { get; set; }

        public double PlaybackProgress { get; set; }
    }
}

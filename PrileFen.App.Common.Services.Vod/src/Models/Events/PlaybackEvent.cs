/*
 * Playback event payload with a fixed Kind string and the video session id.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Events
{
    class PlaybackEvent
    {
        public string Kind =>
            "Playback";

        public string VideoSessionId { get; set; }
    }
}

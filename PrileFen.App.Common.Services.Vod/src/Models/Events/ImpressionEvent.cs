/*
 * Impression event payload with a fixed Kind string and the video session id.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Events
{
    class ImpressionEvent
    {
        public string Kind =>
            "Impression";

        public string VideoSessionId { get; set; }
    }
}

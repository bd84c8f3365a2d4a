/*
 * Activity event payload with a fixed Kind string and the activity session id.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Events
{
    class ActivityEvent
    {
        public string Kind =>
            "Activity";

        public string ActivitySessionId { get; set; }
    }
}

/*
 * Device authorization response; the snake_case property names mirror the JSON keys, so
 * Newtonsoft.Json binds them by name.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Authentication
{
    using Newtonsoft.Json;

    class DeviceAuthorizationResult
    {
        public string device_code { get; set; }

        public string user_code { get; set; }

        public int expires_in { get; set; }

        public int interval { get; set; }

        // On Failure:
        public string error { get; set; }
    }
}

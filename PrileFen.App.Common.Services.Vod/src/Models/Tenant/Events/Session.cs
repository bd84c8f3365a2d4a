/*
 * Event session data: endpoint URI, token type, access token with expiry, and the activity session
 * id.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Events
{
    class Session
    {
        public string EndpointUri { get; set; }

        public string TokenType { get; set; }

        public string AccessToken { get; set; }

        public int ExpiresIn { get; set; }

        public string ActivitySessionId { get; set; }
    }
}

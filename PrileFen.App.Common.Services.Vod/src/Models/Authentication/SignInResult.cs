/*
 * One shape for both sign-in outcomes, so a caller can detect failure from a non-null error.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Authentication
{
    using Newtonsoft.Json;

    class SignInResult
    {
        /* Statuscode 200 */

        public string access_token { get; set; }

        public int expires_in { get; set; }

        public string refresh_token { get; set; }

        public string token_type { get; set; }

        /* Statuscode 400 */

        public string error { get; set; }
    }
}

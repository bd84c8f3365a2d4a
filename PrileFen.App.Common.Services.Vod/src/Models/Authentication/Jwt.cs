namespace PrileFen.App.Common.Services.Vod.Models.Authentication
{
    using Newtonsoft.Json;

    /// <summary>
    /// Token claims read as strings; the terms flag is also held as a string.
    /// </summary>
    class Jwt
    {
        public string tenant_id { get; set; }

        public string has_accepted_terms_and_conditions { get; set; }
    }
}

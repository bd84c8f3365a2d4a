/*
 * Cooperation entry with title and content, and separate dark and light logo lists, each possibly
 * holding several URIs.
 */
using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    internal class Cooperation
    {
        public string Title { get; set; }
        public string Content { get; set; }

        public IEnumerable<string> DarkLogoUris { get; set; }
        public IEnumerable<string> LightLogoUris { get; set; }
    }
}

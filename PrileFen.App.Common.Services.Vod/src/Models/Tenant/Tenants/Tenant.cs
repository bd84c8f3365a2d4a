/*
 * Tenant configuration: features, content kinds, landing page Id, client settings, primary and
 * secondary display names and logos, highlight colour and age recommendation provider. It
 * references none of the sign-in, navigation or imprint types, so those are fetched and held apart
 * from it.
 */
using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    internal class Tenant
    {
        public string Id { get; set; }

        public IEnumerable<Feature> Features { get; set; }
        public IEnumerable<ContentKind> Content { get; set; }

        public string LandingPageId { get; set; }

        public Clients Clients { get; set; }

        public string PrimaryDisplayName { get; set; }
        public string SecondaryDisplayName { get; set; }

        public Logo PrimaryLogo { get; set; }
        public Logo SecondaryLogo { get; set; }

        public string HighlightColor { get; set; }

        public string AgeRecommendationProvider { get; set; }
    }
}

/*
 * Tenant collection with display texts, dark and light title logos, partner logos and artwork of
 * mixed kinds.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Collections
{
    using System.Collections.Generic;

    using PrileFen.App.Common.Services.Vod.Models.Tenant.Artworks;

    class Collection
    {
        public string Id { get; set; }

        public string UriId { get; set; }

        public string Title { get; set; }

        public string DarkTitleLogoUri { get; set; }

        public string LightTitleLogoUri { get; set; }

        public string Teaser { get; set; }

        public string Synopsis { get; set; }

        public string PartnersTitle { get; set; }

        public IEnumerable<string> PartnerLogoUris { get; set; }

        public IEnumerable<ArtworkUri> ArtworkUris { get; set; }

        /// <summary>
        /// Nullable, so an absent watchlist state stays null instead of reading as false.
        /// </summary>
        public bool? IsOnWatchlist { get; set; }
    }
}

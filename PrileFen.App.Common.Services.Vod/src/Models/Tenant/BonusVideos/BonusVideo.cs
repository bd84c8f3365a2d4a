/*
 * Bonus video with id, title, artwork URIs of mixed kinds, and a state whose subclass is told
 * apart by Kind.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.BonusVideos
{
    using System.Collections.Generic;

    using PrileFen.App.Common.Services.Vod.Models.Tenant.Artworks;

    class BonusVideo
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public IEnumerable<ArtworkUri> ArtworkUris { get; set; }

        public BonusVideoState State { get; set; }
    }
}

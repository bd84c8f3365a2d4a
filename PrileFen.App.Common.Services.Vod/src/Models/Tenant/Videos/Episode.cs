/*
 * Episode video: adds a title, synopsis, episode number, IMDb link and production countries to the
 * Video base, and links up to its Season, which in turn links to its Series. EpisodeNumber is a
 * plain int, so it reads 0 if never set.
 */
using System.Collections.Generic;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Geography;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Seasons;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Videos
{
    internal class Episode : Video
    {
        public override VideoKind Kind => VideoKind.Episode;

        public string Title { get; set; }
        public string Synopsis { get; set; }

        public int EpisodeNumber { get; set; }

        public string ImdbUrl { get; set; }

        public Season Season { get; set; }

        public IEnumerable<Country> ProductionCountries { get; set; }
    }
}

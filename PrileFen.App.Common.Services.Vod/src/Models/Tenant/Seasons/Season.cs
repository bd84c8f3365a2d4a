/*
 * Season of a series: its number, title, synopsis, optional release date, age ratings, optional
 * age recommendation, trailer state, bonus videos and artwork, plus a reference back to its
 * Series. ReleaseDate and AgeRecommendation are nullable, so their absence stays distinct from a
 * default date or an age of zero, whereas SeasonNumber is a plain int and reads 0 when never set.
 */
using System;
using System.Collections.Generic;
using PrileFen.App.Common.Services.Vod.Models.Tenant.AgeRatings;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Artworks;
using PrileFen.App.Common.Services.Vod.Models.Tenant.BonusVideos;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Categories;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Geography;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Trailers;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Seasons
{
    internal class Season
    {
        public string Id { get; set; }

        public string Title { get; set; }
        public string Synopsis { get; set; }

        public int SeasonNumber { get; set; }

        public DateTime? ReleaseDate { get; set; }

        public IEnumerable<AgeRating> AgeRatings { get; set; }

        public int? AgeRecommendation { get; set; }

        public TrailerState TrailerState { get; set; }
        public IEnumerable<BonusVideo> BonusVideos { get; set; }

        /// <summary>
        /// Written as Series.Series because, inside this namespace, Series alone names the Series
        /// namespace rather than the class.
        /// </summary>
        public Series.Series Series { get; set; }

        public IEnumerable<ArtworkUri> ArtworkUris { get; set; }
    }
}

using PrileFen.App.Common.Services.Vod.Seasons;
using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod.Videos
{
    /// <summary>
    /// Represents an episode of a series.
    /// </summary>
    public class Episode : Video
    {
        /// <summary>
        /// Internal setters mean only code inside this assembly fills in an episode, so a new field
        /// must be populated there rather than by the app.
        /// </summary>
        public string WebClientUri { get; internal set; }

        /// <summary>
        /// Gets the title of the episode.
        /// </summary>
        public string Title { get; internal set; }

        /// <summary>
        /// Gets the episode number title if the episode has one.
        /// </summary>
        public string EpisodeNumberTitle { get; internal set; }

        /// <summary>
        /// Gets the title of the episode; if this is null,
        /// the episode number title is returned instead.
        /// </summary>
        public string TitleOrEpisodeNumberTitle { get; internal set; }

        /// <summary>
        /// Gets the title of the episode plus its episode number
        /// title.
        /// </summary>
        /// <remarks>
        /// If the episode does not have an episode number title,
        /// this property will be identical to Title.
        /// </remarks>
        public string TitleAndEpisodeNumberTitle { get; internal set; }

        /// <summary>
        /// Gets the title of the episode plus its episode number
        /// title and the title of the season to which it belongs.
        /// </summary>
        public string TitleAndEpisodeNumberTitleAndSeason { get; internal set; }

        /// <summary>
        /// Gets the title of the episode plus its episode number
        /// title, the title of the season to which it belongs and
        /// the title of the series to which that belongs.
        /// </summary>
        public string TitleAndEpisodeNumberTitleAndSeasonAndSeries { get; internal set; }

        /// <summary>
        /// The synopsis is separate from the Teaser and Summary that every video carries.
        /// </summary>
        public string Synopsis { get; internal set; }
        /// <summary>
        /// EpisodeNumber is a plain int, so an episode always reports a number, with zero as the
        /// default when none is set.
        /// </summary>
        public int EpisodeNumber { get; internal set; }

        /// <summary>
        /// Gets the season that the episode belongs to.
        /// </summary>
        public Season Season { get; internal set; }
        /// <summary>
        /// Production countries are declared here and on Movie separately, because Video itself has
        /// no such property.
        /// </summary>
        public IEnumerable<string> ProductionCountries { get; internal set; }
    }
}

/*
 * Describes a person as an IContentItem, so a person can be used wherever a content item is
 * expected. PersonsService.GetPerson fills the name, monogram, date line, biography and the
 * content-item fields from a tenant model. GetPersonAsync then adds the further links and the
 * lazily loaded participation parts. Setters are internal except for the three watchlist flags.
 */
using System;
using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod.Persons
{
    public class Person:IContentItem
    {
        public Gender? Gender { get; internal set; }

        public string Name { get; internal set; }

        /// <summary>
        /// Uppercase initials, first name's then last name's, such as "JD"; it is also the title of
        /// the person's text indicator.
        /// </summary>
        public string Monogram { get; internal set; }

        /// <summary>
        /// Text such as "* 1950 Paris  |  † 2010", or null when neither date is known; the same
        /// string also fills the metadata summaries and the teaser.
        /// </summary>
        public string BirthAndDeathDates { get; internal set; }

        public string Biography { get; internal set; }

        public IEnumerable<Link> FurtherLinks { get; internal set; }

        public LazyList<ParticipationPart> ParticipationParts { get; internal set; }

        #region IContentItem

        public string Id { get; internal set; }

        public string FullTitle { get; internal set; }
        public string ShortTitle { get; internal set; }

        public string FullMetadataSummary { get; internal set; }
        public string ShortMetadataSummary { get; internal set; }

        public string Teaser { get; internal set; }
        public string Summary { get; internal set; }

        public TimeSpan? Runtime { get; internal set; }

        public IContentItemIndicator Indicator { get; internal set; }

        public JpegImage ThumbnailImage { get; internal set; }
        public JpegImage TeaserImage { get; internal set; }
        public JpegImage PortraitCoverImage { get; internal set; }
        public JpegImage LandscapeCoverImage { get; internal set; }
        public JpegImage BackgroundImage { get; internal set; }

        public string VideoUri { get; internal set; }

        public double? PlaybackProgress { get; internal set; }

        /// <summary>
        /// GetPerson leaves these three null on a person; GetParticipation sets them on the movie
        /// and series items of a person's participations.
        /// </summary>
        public bool? IsChangingState { get; set; }
        public bool? CanChangeWatchlistState { get; set; }
        public bool? IsOnWatchlist { get; set; }

        #endregion
    }
}

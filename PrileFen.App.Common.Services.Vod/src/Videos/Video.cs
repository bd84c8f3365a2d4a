using PrileFen.App.Common.Services.Vod.Persons;
using System;
using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod.Videos
{
    /// <summary>
    /// Video holds the details shared by Movie and Episode and provides their IContentItem members.
    /// </summary>
    public abstract class Video : IContentItem
    {
        /// <summary>
        /// Resolution is nullable, so null means the resolution is not known.
        /// </summary>
        public Resolution? Resolution { get; internal set; }
        public string Format { get; internal set; }
        public string MetadataSummary { get; internal set; }
        /// <summary>
        /// Each language list covers a separate track type, so a language can appear in one list
        /// and not in another.
        /// </summary>
        public IEnumerable<string> AudioLanguages { get; internal set; }
        public IEnumerable<string> SubtitleLanguages { get; internal set; }
        public IEnumerable<string> AudioDescriptionLanguages { get; internal set; }
        public IEnumerable<string> ClosedCaptionLanguages { get; internal set; }

        /// <summary>
        /// Gets a collection of all participants of different kinds that was given
        /// for this video by the API.
        /// </summary>
        public IEnumerable<Participant> Participants { get; internal set; }

        /// <summary>
        /// Gets the kind of person that was considered the primary participant kind
        /// of this video by the API, or null if no such kind is available.
        /// </summary>
        public ParticipantKind? PrimaryParticipantsKind { get; internal set; }

        /// <summary>
        /// Gets a collection of the people that were considered the primary
        /// participants of this video by the API, or null if no such people
        /// are available.
        /// </summary>
        public IEnumerable<Person> PrimaryParticipants { get; internal set; }

        /// <summary>
        /// Gets the kind of person that was considered the secondary participant kind
        /// of this video by the API, or null if no such kind is available.
        /// </summary>
        public ParticipantKind? SecondaryParticipantsKind { get; internal set; }

        /// <summary>
        /// Gets a collection of the people that were considered the secondary
        /// participants of this video by the API, or null if no such people
        /// are available.
        /// </summary>
        public IEnumerable<Person> SecondaryParticipants { get; internal set; }

        /// <summary>
        /// The bool? flags are three-valued, so null means the state is unknown and is different
        /// from false.
        /// </summary>
        public IEnumerable<Link> FurtherLinks { get; internal set; }
        public bool? IsActive { get; internal set; }
        public string ActiveInformation { get; internal set; }
        public bool? HasRentalStarted { get; internal set; }
        public bool? IsPinRequired { get; internal set; }

        /// <summary>
        /// Suggestions is a LazyList of IContentItem, so a suggestion may be any content item and
        /// need not be a video.
        /// </summary>
        public LazyList<IContentItem> Suggestions { get; internal set; }
        public IEnumerable<JpegImage> Images { get; internal set; }
        /// <summary>
        /// Id, titles, images and runtime here are the IContentItem members shared by movies and
        /// episodes.
        /// </summary>
        public string Id { get; internal set; }
        public string FullTitle { get; internal set; }
        public string ShortTitle { get; internal set; }
        public string FullMetadataSummary { get; internal set; }
        public string ShortMetadataSummary { get; internal set; }
        public string Teaser { get; internal set; }
        public string Summary { get; internal set; }
        /// <summary>
        /// Runtime is nullable, so null means the length is not known and is different from zero.
        /// </summary>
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
        /// These three watchlist members have public setters, unlike the rest, so code outside the
        /// assembly can change them after loading.
        /// </summary>
        public bool? IsChangingState { get; set; }
        public bool? CanChangeWatchlistState { get; set; }
        public bool? IsOnWatchlist { get; set; }
    }
}

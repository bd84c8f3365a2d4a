using System;
using System.Collections.Generic;
using PrileFen.App.Common.Services.Vod.AgeRatings;
using PrileFen.App.Common.Services.Vod.BonusVideos;
using PrileFen.App.Common.Services.Vod.Series;
using PrileFen.App.Common.Services.Vod.Videos;


namespace PrileFen.App.Common.Services.Vod.Seasons
{
    /// <summary>
    /// Data structure that represents information on a season as required by the application framework.
    /// </summary>
    public class Season :
        IContentItem
    {
        #region Season data

        /// <summary>
        /// The title of the season.
        /// </summary>
        public string Title { get; 
            // Setters are internal, so only the services in this assembly fill a season. Views
            // read it but cannot change it.
            internal set; }
        /// <summary>
        /// The title of the season containing the season number.
        /// </summary>
        public string SeasonNumberTitle { get; 
            internal set; }
        /// <summary>
        /// A combination of <see cref="Title"/> and <see cref="SeasonNumberTitle"/> that consists of the title and as an
        /// alternative the season number title if the season has no title.
        /// </summary>
        public string TitleOrSeasonNumberTitle { get; 
            // Holds the title when the season has one, and otherwise the season number title, so
            // that views need no fallback of their own.
            internal set; }

        /// <summary>
        /// A combination of the <see cref="TitleOrSeasonNumberTitle"/>  and of the hierarchically higher
        /// <see cref="Series"/>.<see cref="Series.Title"/>.
        /// </summary>
        public string TitleOrSeasonNumberTitleAndSeries { get; 
            // Depends on the series title, so it is only meaningful once the season's series is
            // known.
            internal set; }

        /// <summary>
        /// The season number.
        /// </summary>
        public int SeasonNumber { get; 
            internal set; }

        /// <summary>
        /// A description of the season's content.
        /// </summary>
        public string Synopsis { get; 
            internal set; }
        
        /// <summary>
        /// The release year of the season. Not supplied for every season.
        /// </summary>
        public int? ReleaseYear { get; 
            // Null means the server supplied no year. It does not stand for any particular year.
            internal set; }
        /// <summary>
        /// One or more age ratings valid for the season. Not supplied for every season.
        /// </summary>
        public IEnumerable<AgeRating> AgeRatings { get; 
            // May be null or empty when no rating is supplied, and then the primary age rating is
            // expected to be unset as well.
            internal set; }
        /// <summary>
        /// The main age rating applicable for the season i.e. the most restrictive age rating. Supplied if 
        /// an age rating is supplied.
        /// </summary>
        public AgeRating PrimaryAgeRating { get; 
            // When several ratings apply, this is the most restrictive one and not simply the
            // first one in the list.
            internal set; }
        
        /// <summary>
        /// An age recommendation. Not supplied for every season.
        /// </summary>
        public int? AgeRecommendation { get; 
            internal set; }

        /// <summary>
        /// Indicates whether the season has a trailer associated with it or not. An associated trailer can either
        /// be played standalone or afront a episode video playback provided that this is allowed.
        /// </summary>
        public bool? HasTrailer { get; 
            // Null means unknown and is distinct from false. The two trailer flags below only have
            // meaning when this is true.
            internal set; }

        /// <summary>
        /// Indicates whether the season's associated trailer should be played or not. Be sure to check
        /// <see cref="HasTrailer"/> first.
        /// </summary>
        public bool? IsTrailerActive { get; 
            // Tells whether the trailer may actually be played, which can be false even when a
            // trailer exists.
            internal set; }

        /// <summary>
        /// Indicates whether the season's associated trailer requires that the user provides a PIN or not.
        /// Be sure to check <see cref="HasTrailer"/> first.
        /// </summary>
        public bool? IsTrailerPinRequired{ get; 
            // When true, playback of the trailer must wait until the user enters a PIN.
            internal set; }

        /// <summary>
        /// A collections of optional bonus videos that may be played in front of the episode video playback.
        /// </summary>
        public IEnumerable<BonusVideo> BonusVideos { get; 
            // Unlike the other members this setter is public, so code outside the assembly can
            // replace the bonus videos after the season has been built.
            set; }
        
        /// <summary>
        /// The series to which this season belongs.
        /// </summary>
        public Series.Series Series { get; 
            internal set; }

        /// <summary>
        /// The episodes that are contained in this season.
        /// </summary>
        public IEnumerable<Episode> Episodes
        { get; 
            internal set; }

        #endregion

        #region Implementation of IContentItem

        /// <summary>
        /// An unique Id that allows to identify this content item unambigously.
        /// </summary>
        public string Id { get; internal set; }

        /// <summary>
        /// The title of the content item.
        /// </summary>
        public string FullTitle { get; 
            internal set; }

        /// <summary>
        /// The title of the content item. Shorter than <see cref="FullTitle"/>.
        /// </summary>
        public string ShortTitle { get; 
            internal set; }

        /// <summary>
        /// Descriptive elements conveying information on the content items elements that can potentially be displayed in
        /// a long format after each other.
        /// </summary>
        public string FullMetadataSummary { get; 
            internal set; }

        /// <summary>
        /// Descriptive elements conveying information on the content items elements that can potentially be displayed in
        /// a short format after each other. Shorter than <see cref="FullMetadataSummary"/>
        /// </summary>
        public string ShortMetadataSummary { get; 
            internal set; }

        /// <summary>
        /// Description available for the content item. Supplied if <see cref="IContentItem.Summary"/>  is present.
        /// </summary>
        public string Teaser { get; 
            internal set; }

        /// <summary>
        /// Description available for the content item.
        /// </summary>
        public string Summary { get; 
            internal set; }

        /// <summary>
        /// The duration of the content items video.
        /// </summary>
        public TimeSpan? Runtime { get; 
            // Usually left null for container items such as seasons, because they have no single
            // video of their own.
            internal set; }

        /// <summary>
        /// Additional information on the content item that allows to convey for example a reason for a 
        /// disability of the content item or otherwise provide a rational for special treatment for the content item.
        /// </summary>
        public IContentItemIndicator Indicator
        { get;
            internal set; }

        /// <summary>
        /// An image in square format that could be used to present the content item.
        /// </summary>
        public JpegImage ThumbnailImage { get; 
            internal set; }

        /// <summary>
        /// An image in landscape format intended to be used for a teaser.
        /// </summary>
        public JpegImage TeaserImage { get; 
            internal set; }

        /// <summary>
        /// An image in portrait format intended to be used for a detail presentation.
        /// </summary>
        public JpegImage PortraitCoverImage { get; 
            internal set; }

        /// <summary>
        /// An image in landscape format intended to be used for a detail presentation.
        /// </summary>
        public JpegImage LandscapeCoverImage { get; 
            internal set; }

        /// <summary>
        /// An image in landscape format intended to be used for a background presentation.
        /// </summary>
        public JpegImage BackgroundImage { get; 
            internal set; }

        /// <summary>
        /// A Uri that can be used to retrieve a video that is specific for this content item. For a series or a season
        /// the Uri would for example point to a promotion video while for an episode it would point to the actual
        /// episode video.
        /// </summary>
        public string VideoUri { get;  
            internal set; }

        /// <summary>
        /// In case of alvailable playback information this contains a percentual reference point about where the
        /// playback of the content item stopped.
        /// </summary>
        public double?  PlaybackProgress { get; 
            // A percentage of playback, and null when no playback information is available.
            internal set; }

        /// <summary>
        /// Indicates whether the content item is currently changing a state which normally it would not be i.e.
        /// for example that it is currently switching from on to off.
        /// </summary>
        public bool? IsChangingState { get; set; }
        
        /// <summary>
        /// Indicates that we can change the watchlist state of the content i.e. add or remove it from the watchlist.
        /// </summary>
        public bool? CanChangeWatchlistState { get; set; }

        /// <summary>
        /// Indicates whether the content item is currently on the watchlist of the current service provider
        /// or not.        
        /// </summary>
        public bool? IsOnWatchlist { get; set; }

        #endregion
    }
}

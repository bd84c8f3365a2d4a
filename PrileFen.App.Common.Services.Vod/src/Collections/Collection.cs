/*
 * Holds the data for a collection content item: its title, logos, synopsis, a partner section, the
 * items it contains and its lazily listed suggestions, plus the IContentItem fields it shares with
 * other items. Nearly all setters are internal, so only this assembly fills them in; the two title
 * logos and the three watchlist flags have public setters.
 */
using System;
using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod.Collections
{
    public class Collection : IContentItem
    {
        public string WebClientUri { get; internal set; }
        public string Title { get; internal set; }
        public SvgImage DarkTitleLogo { get; set; }
        public SvgImage LightTitleLogo { get; set; }
        public string Synopsis { get; internal set; }

        public string PartnersTitle { get; internal set; }
        public IEnumerable<SvgImage> PartnerLogos { get; internal set; }

        /// <summary>
        /// The items grouped in this collection, each itself an IContentItem.
        /// </summary>
        public IEnumerable<IContentItem> ContentItems { get; internal set; }
        public LazyList<IContentItem> Suggestions { get; internal set; }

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
        /// These three nullable flags stay null until set; ContinueWatchingService sets them after
        /// building an item, and their setters are public so code outside the assembly can change
        /// them too.
        /// </summary>
        public bool? IsChangingState { get; set; }
        public bool? CanChangeWatchlistState { get; set; }
        public bool? IsOnWatchlist { get; set; }
    }
}

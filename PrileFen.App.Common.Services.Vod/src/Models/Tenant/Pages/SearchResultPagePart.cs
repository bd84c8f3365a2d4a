/*
 * Page part that describes a search query and how to show its results, with filters by kind,
 * genre, category, collection, channel, age, language, country and year, plus ordering, count and
 * display options.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Pages
{
    using System.Collections.Generic;

    using PrileFen.App.Common.Services.Vod.Models.Tenant.Search;

    class SearchResultPagePart : PagePart
    {
        public override PagePartKind Kind =>
            PagePartKind.SearchResult;

        /// <summary>
        /// Multi-valued filters are sequences; the collection and channel filters take a single id
        /// each.
        /// </summary>
        public IEnumerable<SearchResultItemKind> Kinds { get; set; }

        public IEnumerable<string> GenreIds { get; set; }

        public IEnumerable<string> CategoryIds { get; set; }

        public string CollectionId { get; set; }

        public string ChannelId { get; set; }

        public SearchResultDisplayMode DisplayMode { get; set; }

        /// <summary>
        /// Both enums are non-nullable, so unset values become Undefined and Ascending, their zero
        /// values.
        /// </summary>
        public SearchResultProperty OrderBy { get; set; }

        public SortDirection SortDirection { get; set; }

        /// <summary>
        /// Null means no count was given.
        /// </summary>
        public int? Count { get; set; }

        public bool IsShowAllEnabled { get; set; }

        public bool IsAnimated { get; set; }

        public string Title { get; set; }

        public string Subtitle { get; set; }

        public string LogoUri { get; set; }

        /// <summary>
        /// Age bounds come as min and max pairs for recommendation and for rating; a null side
        /// leaves that bound unset.
        /// </summary>
        public int? MinimumAgeRecommendation { get; set; }

        public int? MaximumAgeRecommendation { get; set; }

        public int? MinimumAgeRating { get; set; }

        public int? MaximumAgeRating { get; set; }

        /// <summary>
        /// Language filters name one language id each, for audio, audio description, subtitles and
        /// closed captions.
        /// </summary>
        public string AudioLanguageId { get; set; }

        public string AudioDescriptionLanguageId { get; set; }

        public string SubtitleLanguageId { get; set; }

        public string ClosedCaptionLanguageId { get; set; }

        public string ProductionCountryId { get; set; }

        /// <summary>
        /// Year range; either end may be null.
        /// </summary>
        public int? StartYear { get; set; }

        public int? EndYear { get; set; }
    }
}

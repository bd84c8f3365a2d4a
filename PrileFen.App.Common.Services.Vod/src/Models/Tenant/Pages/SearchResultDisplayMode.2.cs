/*
 * Layouts a tenant page can request for a search result block, combining grid, table, slider or
 * cover styles with horizontal scrolling or filtering.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Pages
{
    enum SearchResultDisplayMode
    {
        Thumbnails,
        Table,
        ScrollableHorizontalThumbnails,
        TeaserSlider,
        ScrollableHorizontalSmallTeasers,
        ScrollableHorizontalDetailedThumbnails,
        DetailedThumbnails,
        TeaserThumbnails,
        FilterableThumbnails,
        FilterableTable,
        ScrollableHorizontalCoverPortraits,
        SmoothTeaserSlider,
        CoverPortraits,
        CoverLandscapes,
        ScrollableHorizontalCoverLandscapes
    }
}

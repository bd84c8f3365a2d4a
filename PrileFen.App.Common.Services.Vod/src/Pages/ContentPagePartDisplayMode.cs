namespace PrileFen.App.Common.Services.Vod.Pages
{
    /// <summary>
    /// Ways a content page part can render its items, from thumbnails and covers to sliders.
    /// </summary>
    public enum ContentPagePartDisplayMode
    {
        Thumbnail,
        TeaserThumbnail,
        PortraitCover,
        LandscapeCover,
        ImageBox,
        Slider,
        SmoothSlider,
        SmallSlider
    }
}

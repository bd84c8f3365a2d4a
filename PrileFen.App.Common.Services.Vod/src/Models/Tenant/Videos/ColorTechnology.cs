namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Videos
{
    /// <summary>
    /// Colour processes a tenant video can use, including mixes of colour and black-and-white.
    /// </summary>
    enum ColorTechnology
    {
        Color,
        BlackWhite,
        Colorized,
        ColorWithPartialBlackWhite,
        BlackWhiteWithPartialColor,
        ColorAndBlackWhite
    }
}

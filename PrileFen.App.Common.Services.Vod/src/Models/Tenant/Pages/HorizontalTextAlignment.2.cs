namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Pages
{
    /// <summary>
    /// Horizontal alignment options for text in tenant page parts; Left is the default.
    /// </summary>
    enum HorizontalTextAlignment
    {
        Left,
        Center,
        Right
    }
}

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Pages
{
    /// <summary>
    /// Vertical alignment values; Top is the zero default.
    /// </summary>
    enum VerticalTextAlignment
    {
        Top,
        Center,
        Bottom
    }
}

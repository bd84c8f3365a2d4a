/*
 * Horizontal alignment values; Left is the zero default.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Pages
{
    enum HorizontalTextAlignment
    {
        Left,
        Center,
        Right
    }
}

/*
 * Vertical alignment options for tenant page text; Top is the default value.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Pages
{
    enum VerticalTextAlignment
    {
        Top,
        Center,
        Bottom
    }
}

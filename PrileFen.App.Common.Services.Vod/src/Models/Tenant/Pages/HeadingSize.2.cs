/*
 * Tenant heading levels, named H1 to H3, unlike the app's Large to Small scale.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Pages
{
    enum HeadingSize
    {
        H1,
        H2,
        H3
    }
}

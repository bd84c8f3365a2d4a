/*
 * Client types a tenant page can target: a mobile app or a television app.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Pages
{
    enum ClientKind
    {
        MobileApp,
        TelevisionApp
    }
}

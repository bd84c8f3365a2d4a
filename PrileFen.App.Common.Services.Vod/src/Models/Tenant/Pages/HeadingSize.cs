/*
 * Heading sizes ordered from largest to smallest; ExtraLarge is the zero default.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Pages
{
    enum HeadingSize
    {
        ExtraLarge,
        Large,
        Medium,
        Small,
        ExtraSmall
    }
}

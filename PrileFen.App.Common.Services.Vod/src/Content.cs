/*
 * Enums for the client kind and the content kind, Movies or Series.
 */
namespace PrileFen.App.Common.Services.Vod
{
    public enum ClientKind
    {
        MobileApp,
        TelevisionApp
    }

    public enum ContentKind
    {
        Movies,
        Series
    }
}

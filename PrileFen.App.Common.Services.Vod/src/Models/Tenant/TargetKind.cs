namespace PrileFen.App.Common.Services.Vod.Models.Tenant
{
    /// <summary>
    /// What a tenant link targets: a URL, a page, or a content item.
    /// </summary>
    enum TargetKind
    {
        Url,
        Page,

        Movie,
        Episode,
        Series,
        Season,
        Person,
        Collection
    }
}

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Pages
{
    /// <summary>
    /// Abstract base for page parts; each subclass fixes Kind.
    /// </summary>
    abstract class PagePart
    {
        public abstract PagePartKind Kind { get; }
    }
}

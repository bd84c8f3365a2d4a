namespace PrileFen.App.Common.Services.Vod.Models.Tenant.ContinueWatching
{
    /// <summary>
    /// Abstract base for continue-watching entries; each subclass fixes Kind.
    /// </summary>
    abstract class ContinueWatchingItem
    {
        public abstract ContinueWatchingItemKind Kind { get; }
    }
}

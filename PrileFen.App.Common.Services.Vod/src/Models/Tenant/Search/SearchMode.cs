namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Search
{
    /// <summary>
    /// Tenant search matching mode, either Any or All; Any is the default value.
    /// </summary>
    enum SearchMode
    {
        Any,
        All
    }
}

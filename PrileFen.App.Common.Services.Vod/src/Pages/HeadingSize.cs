namespace PrileFen.App.Common.Services.Vod.Pages
{
    /// <summary>
    /// App-side heading sizes, Large to Small, kept separate from the tenant H1 to H3 levels.
    /// </summary>
    public enum HeadingSize
    {
        Large,
        Medium,
        Small
    }
}

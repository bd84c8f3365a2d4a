namespace PrileFen.App.Common.Services.Vod.Pages
{
    /// <summary>
    /// Filter behaviour of a page part; None is the default value.
    /// </summary>
    public enum FilterMode
    {
        None,
        Filter,
        ShowAll
    }
}

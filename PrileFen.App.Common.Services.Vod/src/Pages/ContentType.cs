namespace PrileFen.App.Common.Services.Vod.Pages
{
    /// <summary>
    /// Content kinds a page part can show, including people.
    /// </summary>
    public enum ContentType
    {
        Movie,
        Episode,
        Series,
        Collection,
        Season,
        Person
    }
}

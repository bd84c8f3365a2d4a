namespace PrileFen.App.Common.Services.Vod.Pages
{
    /// <summary>
    /// Horizontal alignment options for page text; Left is the default value.
    /// </summary>
    public enum HorizontalTextAlignment
    {
        Left,
        Center,
        Right
    }
}

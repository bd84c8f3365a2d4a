namespace PrileFen.App.Common.Services.Vod.Pages
{
    /// <summary>
    /// Vertical alignment options for page text; Top is the default value.
    /// </summary>
    public enum VerticalTextAlignment
    {
        Top,
        Center,
        Bottom
    }
}

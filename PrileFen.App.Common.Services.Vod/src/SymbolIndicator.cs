namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// An indicator exactly describing the indicator feature type of a content item. It may be represented by a symbol depending on the available space
    /// on the screen where it is to be displayed.
    /// </summary>
    public class SymbolIndicator : IContentItemIndicator
    {
    }
}

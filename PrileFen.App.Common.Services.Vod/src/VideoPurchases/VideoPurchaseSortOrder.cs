namespace PrileFen.App.Common.Services.Vod.VideoPurchases
{
    /// <summary>
    /// Sort keys for the purchase list: title or purchase date.
    /// </summary>
    public enum VideoPurchaseSortOrder
    {
        Title,
        PurchaseDate
    }
}

namespace PrileFen.App.Common.Services.Vod.VideoRentals
{
    /// <summary>
    /// Sort keys for the rental list: title or rental date.
    /// </summary>
    public enum VideoRentalSortOrder
    {
        Title,
        RentalDate
    }
}

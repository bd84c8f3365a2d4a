/*
 * Point within an artwork, given as X and Y doubles.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Artworks
{
    public class FocalPoint
    {
        public double X { get; set; }

        public double Y { get; set; }
    }
}

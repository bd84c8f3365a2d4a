/*
 * Aspect ratio stored as two doubles, for example X 16 and Y 9.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.AspectRatios
{
    class AspectRatio
    {
        public double X { get; set; }

        public double Y { get; set; }
    }
}

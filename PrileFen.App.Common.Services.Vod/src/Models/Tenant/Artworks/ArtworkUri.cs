/*
 * Abstract base for artwork URI sets; each subclass fixes Kind and shares overlay, focal point and
 * credits.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Artworks
{
    abstract class ArtworkUri
    {
        public abstract ArtworkUriKind Kind { get; }

        public string Overlay { get; set; }

        public FocalPoint FocalPoint { get; set; }

        public string Credits { get; set; }
    }
}

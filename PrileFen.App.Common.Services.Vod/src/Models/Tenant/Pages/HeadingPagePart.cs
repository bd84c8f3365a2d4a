/*
 * Heading text with an alignment and a size; both enums are non-nullable, so unset values become
 * Left and ExtraLarge.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Pages
{
    class HeadingPagePart : PagePart
    {
        public override PagePartKind Kind =>
            PagePartKind.Heading;

        public string Heading { get; set; }

        public HorizontalTextAlignment HeadingTextAlignment { get; set; }

        public HeadingSize HeadingSize { get; set; }
    }
}

/*
 * Info box page part: content text, dark and light logo URIs, and a call-to-action title with its
 * target.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Pages
{
    class InfoBoxPagePart : PagePart
    {
        public override PagePartKind Kind =>
            PagePartKind.InfoBox;

        public string Content { get; set; }

        public string DarkLogoUri { get; set; }

        public string LightLogoUri { get; set; }

        public string CallToActionTitle { get; set; }

        public Target CallToActionTarget { get; set; }

        /// <summary>
        /// Non-nullable, so an unset alignment becomes Left, the zero value.
        /// </summary>
        public HorizontalTextAlignment Alignment { get; set; }
    }
}

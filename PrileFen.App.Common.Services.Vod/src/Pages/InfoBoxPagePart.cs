/*
 * A page part holding body text, separate dark and light SVG logos, a call-to-action title with
 * its target, and a horizontal alignment.
 */
namespace PrileFen.App.Common.Services.Vod.Pages
{
    public class InfoBoxPagePart : PagePart
    {
        public string Content { get; internal set; }

        public SvgImage DarkLogo { get; internal set; }

        public SvgImage LightLogo { get; internal set; }

        public string CallToActionTitle { get; internal set; }

        public Target CallToActionTarget { get; internal set; }

        public HorizontalTextAlignment Alignment { get; internal set; }
    }
}

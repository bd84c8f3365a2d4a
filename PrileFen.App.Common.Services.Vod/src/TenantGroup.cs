namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// Describes a tenant group.
    /// </summary>
    public class TenantGroup
    {
        /// <summary>
        /// Gets the ID.
        /// </summary>
        public string Id { get; internal set; }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <remarks>
        /// This name shall be used whenever the tenant group name has to be displayed to the user.
        /// It shall only be used when no logo is present.
        /// </remarks>
        public string DisplayName { get; internal set; }

        /// <summary>
        /// Gets the highlight color.
        /// </summary>
        /// <remarks>
        /// This color shall be used as an annotation color when providing content that belongs to the group so the user can tell which brand, content, aso.
        /// belongs to.
        /// </remarks>
        /// <seealso cref="Tenant.HighlightColor"/>
        public Color HighlightColor { get; internal set; }

        /// <summary>
        /// Gets the dark colored logo.
        /// </summary>
        public SvgImage DarkLogo { get; internal set; }

        /// <summary>
        /// Gets the light colored logo.
        /// </summary>
        public SvgImage LightLogo { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether or not the logo shall be rendered in full size.
        /// </summary>
        public bool IsLogoFullSize { get; set; }

        /// <summary>
        /// Gets the left extension color of the logo.
        /// </summary>
        /// <remarks>
        /// This color shall be used as a background color behind the logo on the left side when the logo cannot reach the left screen edge naturally.
        /// </remarks>
        public Color LogoLeftExtensionColor { get; set; }
    }
}

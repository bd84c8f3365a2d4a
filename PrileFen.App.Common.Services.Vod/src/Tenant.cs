using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// Describes tenant information.
    /// </summary>
    public class Tenant
    {
        /// <summary>
        /// Gets the ID.
        /// </summary>
        public string Id { get; internal set; }

        /// <summary>
        /// Gets the primary display name.
        /// </summary>
        /// <remarks>
        /// For tenants that only have one brand this is the dedicated name to display to end users especially when the logo is missing.
        /// Otherwise, this is the name that used within the primary navigation.
        /// </remarks>
        public string PrimaryDisplayName { get; internal set; }

        /// <summary>
        /// Gets the primary dark logo.
        /// </summary>
        /// <remarks>
        /// For tenants that only have one brand this is the dark variant of the logo to be used with the dark color scheme.
        /// Otherwise, this is the logo that shall be used within the primary navigation.
        /// </remarks>
        public SvgImage PrimaryDarkLogo { get; internal set; }

        /// <summary>
        /// Gets the primary light logo.
        /// </summary>
        /// <remarks>
        /// For tenants that only have one brand this is the light variant of the logo to be used with the light color scheme.
        /// Otherwise, this is the logo that shall be used within the primary navigation.
        /// </remarks>
        public SvgImage PrimaryLightLogo { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether or not the primary logo shall be rendered in full size.
        /// </summary>
        public bool IsPrimaryLogoFullSize { get; set; }

        /// <summary>
        /// Gets the left extension color of the primary logo.
        /// </summary>
        /// <remarks>
        /// This color shall be used as a background color behind the logo on the left side when the logo cannot reach the left screen edge naturally.
        /// </remarks>
        public Color PrimaryLogoLeftExtensionColor { get; set; }

        /// <summary>
        /// Gets the domain.
        /// </summary>
        public string Domain { get; internal set; }

        /// <summary>
        /// Gets the parent domain.
        /// </summary>
        /// <returns>The parent domain or <code>null</code> when there is no parent domain.</returns>
        public string ParentDomain { get; internal set; }

        /// <summary>
        /// Gets the content.
        /// </summary>
        public IEnumerable<ContentKind> Content { get; internal set; }

        /// <summary>
        /// Gets the features.
        /// </summary>
        public IEnumerable<Feature> Features { get; internal set; }

        /// <summary>
        /// Gets the secondary display name.
        /// </summary>
        /// <remarks>
        /// This property is only non-<code>null</code> for tenants that have two brands and shall be displayed within the secondary
        /// navigation.
        /// </remarks>
        public string SecondaryDisplayName { get; internal set; }

        /// <summary>
        /// Gets the secondary dark logo.
        /// </summary>
        /// <remarks>
        /// This property is only non-<code>null</code> for tenants that have two brands and shall be rendered within the dark color
        /// scheme within the secondary navigation.
        /// </remarks>
        public SvgImage SecondaryDarkLogo { get; internal set; }

        /// <summary>
        /// Gets the secondary light logo.
        /// </summary>
        /// <remarks>
        /// This property is only non-<code>null</code> for tenants that have two brands and shall be rendered within the light color
        /// scheme within the secondary navigation.
        /// </remarks>
        public SvgImage SecondaryLightLogo { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether or not the secondary logo shall be rendered in full size.
        /// </summary>
        public bool IsSecondaryLogoFullSize { get; set; }

        /// <summary>
        /// Gets the left extension color of the secondary logo.
        /// </summary>
        /// <remarks>
        /// This color shall be used as a background color behind the logo on the left side when the logo cannot reach the left screen edge naturally.
        /// </remarks>
        public Color SecondaryLogoLeftExtensionColor { get; set; }

        /// <summary>
        /// Gets the display category.
        /// </summary>
        /// <remarks>
        /// For tenants that have two brands this property is only non-<code>null</code> for one of the tenants and shall be displayed within the primary navigation.
        /// </remarks>
        public string DisplayCategory { get; internal set; }

        /// <summary>
        /// Gets the highlight color.
        /// </summary>
        /// <remarks>
        /// This color shall be used as an annotation color when providing content that belongs to the tenant so the user can tell which brand, content, aso.
        /// belongs to.
        /// </remarks>
        /// <seealso cref="TenantGroup.HighlightColor"/>
        public Color HighlightColor { get; internal set; }

        /// <summary>
        /// Gets an age recommendation provider.
        /// </summary>
        /// <remarks>
        /// This property is used to provide additional information about the used age recommendation ratings. The value may have use other than the actual
        /// age rating, e.g. information about a specific FSK provider.
        /// </remarks>
        public string AgeRecommendationProvider { get; internal set; }

        /// <summary>
        /// Gets the ID of the landing page.
        /// </summary>
        public string LandingPageId { get; internal set; }
    }
}

namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// Describes a contact page.
    /// </summary>
    public class Contact
    {
        /// <summary>
        /// Gets the information.
        /// </summary>
        /// <remarks>
        /// Supports tags like <![CDATA[<strong></strong>]]> or <![CDATA[<b></b>]]>, also emphasized content is supported
        /// <![CDATA[<em></em>]]> or <![CDATA[<i></i>]]>, underlined content is supported <![CDATA[<u></u>]]> or URL links
        /// are supported <![CDATA[<a></a>]]>.
        /// </remarks>
        public string Information { get; set; }

        /// <summary>
        /// Gets a value indicating whether or not the contact form can be sent to the tenant group.
        /// </summary>
        /// <remarks>
        /// This may set to <code>false</code> when new contact forms are implemented in a way that they include the tenant where the form was sent from.
        /// </remarks>
        public bool CanSendToTenantGroup { get; set; }

        /// <summary>
        /// Gets the tenant group display name.
        /// </summary>
        public string TenantGroupDisplayName { get; set; }
    }
}

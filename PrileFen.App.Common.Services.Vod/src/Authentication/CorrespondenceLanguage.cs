namespace PrileFen.App.Common.Services.Vod.Authentication
{
    /// <summary>
    /// Describes a language the customer service could use to communicate with the account holder.
    /// </summary>
    public class CorrespondenceLanguage
    {
        /// <summary>
        /// Gets the ISO code of the correspondence language.
        /// </summary>
        /// <value>
        /// The ISO code of the correspondence language.
        /// </value>
        public string IsoCode { get; internal set; }

        /// <summary>
        /// Gets the name of the correspondence language.
        /// </summary>
        /// <value>
        /// The name of the correspondence language.
        /// </value>
        public string Name { get; internal set; }
    }
}

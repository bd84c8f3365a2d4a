namespace PrileFen.App.Common.Services.Vod.Authentication
{
    /// <summary>
    /// Provides information for the pin update operation.
    /// </summary>
    public record PinUpdate
    {
        /// <summary>
        /// Gets or sets the new pin.
        /// </summary>
        /// <value>
        /// The new pin.
        /// </value>
        public string NewPin { get; set; }

        /// <summary>
        /// Gets or sets the new pin starting age in years.
        /// </summary>
        /// <value>
        /// The new pin starting age in years.
        /// </value>
        public int NewPinStartingAge { get; set; }
    }
}

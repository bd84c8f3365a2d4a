namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// A <see cref="PersonTarget"/> represents a navigation target that leads to a person.
    /// </summary>
    public class PersonTarget : Target
    {
        /// <summary>
        /// Gets the ID or URI ID of the person.
        /// </summary>
        public string IdOrUriId { get; internal set; }
    }
}

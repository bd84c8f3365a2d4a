namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// A <see cref="CollectionTarget"/> represents a navigation target that leads to a collection.
    /// </summary>
    public class CollectionTarget : Target
    {
        /// <summary>
        /// Gets the ID or URI ID of the collection.
        /// </summary>
        public string IdOrUriId { get; internal set; }
    }
}

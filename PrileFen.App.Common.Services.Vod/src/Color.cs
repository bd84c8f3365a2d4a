namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// Describes color values.
    /// </summary>
    public class Color
    {
        /// <summary>
        /// Gets the red value.
        /// </summary>
        public int R { get; internal set; }

        /// <summary>
        /// Gets the green value.
        /// </summary>
        public int G { get; internal set; }

        /// <summary>
        /// Gets the blue value.
        /// </summary>
        public int B { get; internal set; }
    }
}

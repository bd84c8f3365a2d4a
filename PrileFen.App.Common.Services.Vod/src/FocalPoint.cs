namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// Describes image focal points.
    /// </summary>
    public class FocalPoint
    {
        /// <summary>
        /// Gets the <c>X</c> coordinate of the focal point.
        /// </summary>
        public double X { get; internal set; }

        /// <summary>
        /// Gets the <c>Y</c> coordinate of the focal point.
        /// </summary>
        public double Y { get; internal set; }
    }
}

namespace PrileFen.App.Common.Services
{
    /// <summary>
    /// Represents a range. The range is inclusive, meaning both, <see cref="Range.Start"/> and <see cref="Range.End"/>, are part of the
    /// range.
    /// </summary>
    public class Range
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Range"/> class.
        /// </summary>
        /// <param name="start">The start of the range.</param>
        /// <param name="end">The end of the range.</param>
        public Range(int start, int end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// Gets the start of this range.
        /// </summary>
        public int Start { get; }

        /// <summary>
        /// Gets the end of this range.
        /// </summary>
        public int End { get; }
    }
}

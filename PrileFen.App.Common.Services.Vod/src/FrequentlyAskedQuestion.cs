namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// A frequently asked question.
    /// </summary>
    public class FrequentlyAskedQuestion
    {
        /// <summary>
        /// The question.
        /// </summary>
        public string Question { get; internal set; }

        /// <summary>
        /// The answer.
        /// </summary>
        public string Answer { get; internal set; }
    }
}

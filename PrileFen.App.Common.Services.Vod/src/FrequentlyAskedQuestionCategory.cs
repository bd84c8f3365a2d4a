using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// A category of frequently asked questions.
    /// </summary>
    public class FrequentlyAskedQuestionCategory
    {
        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title { get; internal set; }

        /// <summary>
        /// Gets the questions.
        /// </summary>
        public IEnumerable<FrequentlyAskedQuestion> Questions { get; internal set; }
    }
}

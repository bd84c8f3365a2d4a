/*
 * Titled group holding a sequence of frequently asked questions and their answers.
 */
using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    internal class FrequentlyAskedQuestionCategory
    {
        public string Title { get; set; }
        public IEnumerable<FrequentlyAskedQuestion> Questions { get; set; }
    }
}

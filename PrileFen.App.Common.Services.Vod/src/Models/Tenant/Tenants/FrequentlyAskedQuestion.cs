/*
 * One frequently asked question paired with its answer.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    internal class FrequentlyAskedQuestion
    {
        public string Question { get; set; }
        public string Answer { get; set; }
    }
}

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Persons
{
    using System.Collections.Generic;

    /// <summary>
    /// Participation items of mixed kinds plus a nullable total count.
    /// </summary>
    class Participations
    {
        public IEnumerable<Participation> Items { get; set; }

        public int? TotalCount { get; set; }
    }
}

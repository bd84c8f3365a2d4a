/*
 * Participation of kind Series that links to the Series involved.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Persons
{
    using PrileFen.App.Common.Services.Vod.Models.Tenant.Series;

    class SeriesParticipation : Participation
    {
        public override ParticipationKind Kind =>
            ParticipationKind.Series;

        public Series Series { get; set; }
    }
}

/*
 * Participation of kind Movie that links to the Movie involved.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Persons
{
    using PrileFen.App.Common.Services.Vod.Models.Tenant.Videos;

    class MovieParticipation : Participation
    {
        public override ParticipationKind Kind =>
            ParticipationKind.Movie;

        public Movie Movie { get; set; }
    }
}

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Persons
{
    /// <summary>
    /// Whether a tenant person's participation is in a movie or a series.
    /// </summary>
    enum ParticipationKind
    {
        Movie,
        Series
    }
}

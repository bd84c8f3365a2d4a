namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Persons
{
    /// <summary>
    /// Abstract base for participations; each subclass fixes Kind.
    /// </summary>
    abstract class Participation
    {
        public abstract ParticipationKind Kind { get; }
    }
}

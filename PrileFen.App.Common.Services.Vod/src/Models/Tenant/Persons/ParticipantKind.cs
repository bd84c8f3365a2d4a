namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Persons
{
    /// <summary>
    /// Participant roles; Undefined is the zero default.
    /// </summary>
    enum ParticipantKind
    {
        Undefined,
        Actor,
        Director,
        Presenter,
        Narrator
    }
}

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Persons
{
    /// <summary>
    /// Roles a person can have in a tenant production, from actor to sound designer; Actor is the
    /// default value.
    /// </summary>
    enum ParticipantKind
    {
        Actor,
        Director,
        Producer,
        Writer,
        Editor,
        Camera,
        Composer,
        Voice,
        Misc,
        Protagonist,
        TemplateAuthor,
        Commentator,
        SoundDesigner
    }
}

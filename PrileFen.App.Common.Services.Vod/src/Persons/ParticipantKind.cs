namespace PrileFen.App.Common.Services.Vod.Persons
{
    /// <summary>
    /// Roles the app exposes for a person's work on a title, with the same members and order as the
    /// tenant ParticipantKind.
    /// </summary>
    public enum ParticipantKind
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

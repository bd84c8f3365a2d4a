namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Persons
{
    /// <summary>
    /// Links a person to a role kind with a free-text description.
    /// </summary>
    class Participant
    {
        public Person Person { get; set; }

        public ParticipantKind Kind { get; set; }

        public string Description { get; set; }
    }
}

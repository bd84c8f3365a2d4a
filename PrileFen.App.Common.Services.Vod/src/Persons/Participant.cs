/*
 * Links a person to a participation kind and a description; GetParticipant builds it.
 */
namespace PrileFen.App.Common.Services.Vod.Persons
{
    public class Participant
    {
        public Person Person { get; internal set; }

        public ParticipantKind Kind { get; internal set; }

        public string Description { get; internal set; }
    }
}

/*
 * Groups the lazily loaded movies and series of one participation kind.
 */
namespace PrileFen.App.Common.Services.Vod.Persons
{
    public class ParticipationPart
    {
        public ParticipantKind Kind { get; internal set; }
        public LazyList<IContentItem> ContentItems { get; internal set; }
    }
}

/*
 * Abstract base of Movie and Episode: Kind names the subtype, Id and UriId identify the video, and
 * it holds runtime, aspect ratio, optional resolution and colour technology, four language lists,
 * participants, artwork, the current state and optional playback progress. State holds one
 * VideoState subtype, and its Kind decides which extra fields, such as a rental expiry or an
 * activation time, apply. Runtime is a plain int, so an unset value reads 0.
 */
using System.Collections.Generic;
using PrileFen.App.Common.Services.Vod.Models.Tenant.AspectRatios;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Artworks;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Geography;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Persons;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Videos
{
    internal abstract class Video
    {
        public abstract VideoKind Kind { get; }

        public string Id { get; set; }
        public string UriId { get; set; }

        public int Runtime { get; set; }
        public AspectRatio AspectRatio { get; set; }
        public Resolution? Resolution { get; set; }
        public ColorTechnology? ColorTechnology { get; set; }

        public IEnumerable<Language> AudioLanguages { get; set; }
        public IEnumerable<Language> SubtitleLanguages { get; set; }
        public IEnumerable<Language> AudioDescriptionLanguages { get; set; }
        public IEnumerable<Language> ClosedCaptionLanguages { get; set; }

        public IEnumerable<Participant> Participants { get; set; }

        public IEnumerable<ArtworkUri> ArtworkUris { get; set; }

        public VideoState State { get; set; }

        public double? PlaybackProgress { get; set; }
    }
}

using PrileFen.App.Common.Services.Vod.AgeRatings;
using PrileFen.App.Common.Services.Vod.BonusVideos;
using PrileFen.App.Common.Services.Vod.Persons;
using System;
using System.Collections.Generic;
using System.Linq;
using MA = PrileFen.App.Common.Services.Vod.Models.Tenant.Artworks;
using MB = PrileFen.App.Common.Services.Vod.Models.Tenant.BonusVideos;
using MR = PrileFen.App.Common.Services.Vod.Models.Tenant.AgeRatings;
using MT = PrileFen.App.Common.Services.Vod.Models.Tenant.Trailers;
using MV = PrileFen.App.Common.Services.Vod.Models.Tenant.Videos;

namespace PrileFen.App.Common.Services.Vod.Videos
{
    /// <summary>
    /// Maps movie and episode payloads to videos.
    /// </summary>
    public class VideosService
    {
        private readonly VodService vodService;

        internal VideosService(VodService vodService)
        {
            this.vodService = vodService;
        }

        #region Converters

        /// <summary>
        /// Joins the non-blank parts of a title with " · "; null when no part is left.
        /// </summary>
        internal static string JoinTitles(params string[] parts)
        {
            var nonBlankParts = parts.Where(p => !string.IsNullOrWhiteSpace(p)).ToList();

            return nonBlankParts.Any() ? string.Join(" · ", nonBlankParts) : null;
        }

        internal IEnumerable<AgeRating> GetAgeRatings(IEnumerable<MR::AgeRating> ageRatings)
        {
            return ageRatings?.Select(a => vodService.AgeRatings.GetAgeRating(a)).ToList();
        }

        /// <summary>
        /// The most restrictive rating, i.e. the one with the highest minimum age; null without
        /// ratings.
        /// </summary>
        internal AgeRating GetPrimaryAgeRating(IEnumerable<MR::AgeRating> ageRatings)
        {
            var ageRating = ageRatings?.OrderByDescending(a => a.MinimumAge).FirstOrDefault();

            return ageRating != null ? vodService.AgeRatings.GetAgeRating(ageRating) : null;
        }

        /// <summary>
        /// A missing or unavailable trailer state counts as no trailer.
        /// </summary>
        internal bool HasTrailer(MT::TrailerState trailerState) =>
            trailerState != null && trailerState.Kind != MT::TrailerStateKind.Unavailable;

        internal bool IsTrailerActive(MT::TrailerState trailerState) =>
            trailerState is MT::ActiveTrailerState;

        internal bool IsTrailerPinRequired(MT::TrailerState trailerState) =>
            (trailerState as MT::ActiveTrailerState)?.IsPinRequired == true;

        /// <summary>
        /// Only bonus videos that can be played are listed; a missing list gives an empty one.
        /// </summary>
        internal IEnumerable<BonusVideo> GetBonusVideos(IEnumerable<MB::BonusVideo> bonusVideos)
        {
            return (bonusVideos ?? Enumerable.Empty<MB::BonusVideo>())
                .Where(b => b.State is MB::ActiveBonusVideoState)
                .Select(b => new BonusVideo
                {
                    Id = b.Id,
                    Title = b.Title,
                    ThumbnailImage = vodService.Artworks.GetThumbnailImage(b.ArtworkUris),
                    IsPinRequired = ((MB::ActiveBonusVideoState)b.State).IsPinRequired == true,
                })
                .ToList();
        }

        private Resolution? GetResolution(MV::Resolution? resolution)
        {
            switch (resolution)
            {
                case MV::Resolution.StandardDefinition:
                    return Resolution.StandardDefinition;
                case MV::Resolution.HighDefinition:
                    return Resolution.HighDefinition;
                case MV::Resolution.UltraHighDefinition:
                    return Resolution.UltraHighDefinition;
            }

            return null;
        }

        /// <summary>
        /// Joins the known parts with "  |  ", e.g. "2019  |  Drama/Comedy  |  France  |  95
        /// Minutes"; null when nothing is known.
        /// </summary>
        private string GetMetadataSummary(int? releaseYear, IEnumerable<string> genres, IEnumerable<string> productionCountries, TimeSpan? runtime)
        {
            var metadata = new List<string>();

            if (releaseYear != null)
                metadata.Add(releaseYear.ToString());
            if (genres != null && genres.Any())
                metadata.Add(string.Join("/", genres));
            if (productionCountries != null && productionCountries.Any())
                metadata.Add(string.Join(", ", productionCountries));
            if (runtime != null && runtime.Value > TimeSpan.Zero)
                metadata.Add(vodService.Localization.GetEstimatedRuntime(runtime.Value));

            return metadata.Any() ? string.Join("  |  ", metadata) : null;
        }

        /// <summary>
        /// Fills the members movies and episodes share. The artwork lists are tried in order, so
        /// an episode falls back to the artworks of its season and series.
        /// </summary>
        private void SetVideo(Video result, MV::Video video, params IEnumerable<MA::ArtworkUri>[] artworkUris)
        {
            var participants = (video.Participants ?? Enumerable.Empty<Models.Tenant.Persons.Participant>())
                .Select(p => vodService.Persons.GetParticipant(p))
                .ToList();
            var directors = participants.Where(p => p.Kind == ParticipantKind.Director).Select(p => p.Person).ToList();
            var actors = participants.Where(p => p.Kind == ParticipantKind.Actor).Select(p => p.Person).ToList();

            result.Id = video.Id;
            // The runtime is sent in seconds.
            result.Runtime = TimeSpan.FromSeconds(video.Runtime);
            result.Resolution = GetResolution(video.Resolution);

            var format = new List<string>();
            if (result.Resolution != null)
                format.Add(vodService.Localization.GetResolution(result.Resolution.Value));
            if (video.AspectRatio != null)
                format.Add(vodService.Localization.GetDouble(video.AspectRatio.X, 2) + ":" + vodService.Localization.GetDouble(video.AspectRatio.Y, 2));
            result.Format = format.Any() ? string.Join(", ", format) : null;

            result.AudioLanguages = video.AudioLanguages?.Select(l => l.Name).ToList();
            result.SubtitleLanguages = video.SubtitleLanguages?.Select(l => l.Name).ToList();
            result.AudioDescriptionLanguages = video.AudioDescriptionLanguages?.Select(l => l.Name).ToList();
            result.ClosedCaptionLanguages = video.ClosedCaptionLanguages?.Select(l => l.Name).ToList();

            // Directors come first and actors second; a kind without people stays null.
            result.Participants = participants;
            result.PrimaryParticipantsKind = directors.Any() ? ParticipantKind.Director : null;
            result.PrimaryParticipants = directors.Any() ? directors : null;
            result.SecondaryParticipantsKind = actors.Any() ? ParticipantKind.Actor : null;
            result.SecondaryParticipants = actors.Any() ? actors : null;

            result.ThumbnailImage = vodService.Artworks.GetThumbnailImage(artworkUris);
            result.TeaserImage = vodService.Artworks.GetTeaserImage(artworkUris);
            result.PortraitCoverImage = vodService.Artworks.GetPortraitCoverImage(artworkUris);
            result.LandscapeCoverImage = vodService.Artworks.GetLandscapeCoverImage(artworkUris);
            result.BackgroundImage = vodService.Artworks.GetBackgroundImage(artworkUris);
            result.VideoUri = vodService.Artworks.GetVideoUri(artworkUris);
            result.PlaybackProgress = video.PlaybackProgress;

            SetVideoState(result, video.State);
        }

        /// <summary>
        /// Only active videos and active rentals can be played. A rental has started once it has
        /// an expiry; other states only tell why the video cannot be played.
        /// </summary>
        private void SetVideoState(Video result, MV::VideoState videoState)
        {
            result.IsActive = false;
            result.IsPinRequired = false;

            switch (videoState)
            {
                case MV::ActiveVideoState activeVideoState:
                    result.IsActive = true;
                    result.IsPinRequired = activeVideoState.IsPinRequired == true;

                    break;
                case MV::ActiveRentalVideoState activeRentalVideoState:
                    result.IsActive = true;
                    result.IsPinRequired = activeRentalVideoState.IsPinRequired;
                    result.HasRentalStarted = activeRentalVideoState.RentalExpirationDateTime != null;

                    if (activeRentalVideoState.RentalExpirationDateTime != null)
                    {
                        var timeSpan = vodService.Localization.GetTimeSpan(activeRentalVideoState.RentalExpirationDateTime.Value.ToUniversalTime() - DateTime.UtcNow);

                        result.ActiveInformation = vodService.Localization.Get("Services:Vod:VideoState:ActiveRental").Replace("{TimeSpan}", timeSpan);
                        result.Indicator = new TextIndicator { Title = result.ActiveInformation, Subtitle = timeSpan };
                    }

                    break;
                case MV::UpcomingVideoState upcomingVideoState:
                    result.ActiveInformation = vodService.Localization.Get("Services:Vod:VideoState:Upcoming").Replace("{DateTime}", vodService.Localization.GetLocalDateAndTime(upcomingVideoState.ActiveFromDateTime));
                    result.Indicator = new TextIndicator { Title = result.ActiveInformation, Subtitle = vodService.Localization.GetDate(upcomingVideoState.ActiveFromDateTime.ToLocalTime()) };

                    break;
                case MV::VideoState otherVideoState:
                    result.ActiveInformation = vodService.Localization.Get($"Services:Vod:VideoState:{otherVideoState.Kind}");

                    break;
            }
        }

        internal Movie GetMovie(MV::Movie movie)
        {
            var genres = movie.Genres?.Select(g => g.Name).ToList() ?? new List<string>();
            var productionCountries = movie.ProductionCountries?.Select(c => c.Name).ToList();

            var result = new Movie
            {
                Title = movie.Title,
                OriginalTitle = movie.OriginalTitle,
                Synopsis = movie.Synopsis,
                ReleaseYear = movie.ReleaseDate?.Year,
                AgeRatings = GetAgeRatings(movie.AgeRatings),
                PrimaryAgeRating = GetPrimaryAgeRating(movie.AgeRatings),
                AgeRecommendation = movie.AgeRecommendation,
                HasTrailer = HasTrailer(movie.TrailerState),
                IsTrailerActive = IsTrailerActive(movie.TrailerState),
                IsTrailerPinRequired = IsTrailerPinRequired(movie.TrailerState),
                BonusVideos = GetBonusVideos(movie.BonusVideos),
                FurtherTitles = movie.FurtherTitles,
                Awards = movie.Awards?.ToList() ?? new List<string>(),
                Ratings = movie.Ratings,
                OriginalLanguages = movie.OriginalLanguages?.Select(l => l.Name).ToList(),
                ProductionCountries = productionCountries,
                FullTitle = movie.Title,
                ShortTitle = movie.Title,
                Teaser = movie.Teaser,
                Summary = movie.Synopsis,
            };

            SetVideo(result, movie, movie.ArtworkUris);

            result.MetadataSummary = GetMetadataSummary(result.ReleaseYear, genres, productionCountries, result.Runtime);
            result.FullMetadataSummary = result.MetadataSummary;
            result.ShortMetadataSummary = GetMetadataSummary(result.ReleaseYear, genres.Take(1), null, null);

            return result;
        }

        /// <summary>
        /// The season, with its series, comes from the episode's back reference; the number titles
        /// read "Episode 3" and the like.
        /// </summary>
        internal Episode GetEpisode(MV::Episode episode)
        {
            var season = episode.Season != null ? vodService.Seasons.GetSeason(episode.Season) : null;
            var episodeNumberTitle = vodService.Localization.Get("Services:Vod:EpisodeNumberTitle").Replace("{EpisodeNumber}", episode.EpisodeNumber.ToString());
            var titleOrEpisodeNumberTitle = !string.IsNullOrWhiteSpace(episode.Title) ? episode.Title : episodeNumberTitle;
            var productionCountries = episode.ProductionCountries?.Select(c => c.Name).ToList();

            var result = new Episode
            {
                Title = episode.Title,
                EpisodeNumber = episode.EpisodeNumber,
                EpisodeNumberTitle = episodeNumberTitle,
                TitleOrEpisodeNumberTitle = titleOrEpisodeNumberTitle,
                TitleAndEpisodeNumberTitle = JoinTitles(episodeNumberTitle, episode.Title),
                TitleAndEpisodeNumberTitleAndSeason = JoinTitles(season?.TitleOrSeasonNumberTitle, episodeNumberTitle, episode.Title),
                TitleAndEpisodeNumberTitleAndSeasonAndSeries = JoinTitles(season?.Series?.Title, season?.TitleOrSeasonNumberTitle, episodeNumberTitle, episode.Title),
                Synopsis = episode.Synopsis,
                Season = season,
                ProductionCountries = productionCountries,
                ShortTitle = titleOrEpisodeNumberTitle,
                ShortMetadataSummary = season?.Series?.Title,
                FullMetadataSummary = season?.TitleOrSeasonNumberTitleAndSeries,
                Summary = episode.Synopsis,
            };
            result.FullTitle = result.TitleAndEpisodeNumberTitleAndSeasonAndSeries;

            SetVideo(result, episode, episode.ArtworkUris, episode.Season?.ArtworkUris, episode.Season?.Series?.ArtworkUris);

            result.MetadataSummary = GetMetadataSummary(season?.ReleaseYear, null, productionCountries, result.Runtime);

            return result;
        }

        #endregion
    }
}

/*
 * Loads a person from the tenant API and turns tenant models into the app's person, participant
 * and participation types. GetPersonAsync fetches the person and adds external links. It then sets
 * up a lazy list of participation parts, where each participant kind that has at least one item
 * becomes one part. An ActionBlock loads each part on demand, and each part holds a second lazy
 * list whose pages of 24 movies or series load through their own ActionBlock. Every request
 * carries the access token, the stored token type and the current language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using PrileFen.App.Common.Services.Vod.Models;
using Newtonsoft.Json;
using System.Threading.Tasks.Dataflow;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Persons;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Videos;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Series;

namespace PrileFen.App.Common.Services.Vod.Persons
{
    public class PersonsService
    {
        #region Fields

        /// <summary>
        /// Supplies the HTTP client, configuration, authentication, storage, localization and the
        /// video and series converters used below.
        /// </summary>
        private readonly VodService vodService;

        #endregion

        #region Constructors

        internal PersonsService(VodService vodService)
        {
            this.vodService = vodService;
        }

        #endregion

        #region Converters

        /// <summary>
        /// Maps the tenant gender to the app gender; null and any value other than Male or Female
        /// give null.
        /// </summary>
        private Gender? GetGender(Models.Tenant.Persons.Gender? gender)
        {
            if (gender == null)
                return null;

            switch (gender)
            {
                case Models.Tenant.Persons.Gender.Male:
                    return Gender.Male;
                case Models.Tenant.Persons.Gender.Female:
                    return Gender.Female;
            }

            return null;
        }

        /// <summary>
        /// Maps each tenant participant kind to the app value of the same name; any other value
        /// throws a validation ServiceException.
        /// </summary>
        private ParticipantKind GetParticipantKind(Models.Tenant.Persons.ParticipantKind participantKind)
        {
            switch (participantKind)
            {
                case Models.Tenant.Persons.ParticipantKind.Actor:
                    return ParticipantKind.Actor;
                case Models.Tenant.Persons.ParticipantKind.Camera:
                    return ParticipantKind.Camera;
                case Models.Tenant.Persons.ParticipantKind.Commentator:
                    return ParticipantKind.Commentator;
                case Models.Tenant.Persons.ParticipantKind.Composer:
                    return ParticipantKind.Composer;
                case Models.Tenant.Persons.ParticipantKind.Director:
                    return ParticipantKind.Director;
                case Models.Tenant.Persons.ParticipantKind.Editor:
                    return ParticipantKind.Editor;
                case Models.Tenant.Persons.ParticipantKind.Misc:
                    return ParticipantKind.Misc;
                case Models.Tenant.Persons.ParticipantKind.Producer:
                    return ParticipantKind.Producer;
                case Models.Tenant.Persons.ParticipantKind.Protagonist:
                    return ParticipantKind.Protagonist;
                case Models.Tenant.Persons.ParticipantKind.SoundDesigner:
                    return ParticipantKind.SoundDesigner;
                case Models.Tenant.Persons.ParticipantKind.TemplateAuthor:
                    return ParticipantKind.TemplateAuthor;
                case Models.Tenant.Persons.ParticipantKind.Voice:
                    return ParticipantKind.Voice;
                case Models.Tenant.Persons.ParticipantKind.Writer:
                    return ParticipantKind.Writer;

                default:
                    throw new ServiceException(ServiceExceptionKind.Validation, "Type not known.");
            }
        }

        /// <summary>
        /// Converts a movie or series participation to its content item through the video or series
        /// service, then sets its watchlist flags from whether the tenant has the Watchlist
        /// feature.
        /// </summary>
        private IContentItem GetParticipation(Models.Tenant.Persons.Participation participation, bool canChangeWatchlistState)
        {
            IContentItem contentItem;

            switch (participation)
            {
                case MovieParticipation movieParticipation:
                    {
                        contentItem = vodService.Videos.GetMovie(movieParticipation.Movie);
                        break;
                    }
                case SeriesParticipation seriesParticipation:
                    {
                        contentItem = vodService.Series.GetSeries(seriesParticipation.Series);
                        break;
                    }
                // Only movie and series participations are converted; any other subtype throws.
                default:
                    throw new ServiceException(ServiceExceptionKind.Validation, "Type not known.");
            }

            // With the feature on, items start as changeable, off the watchlist and not
            // mid-change; with it off, only CanChangeWatchlistState is written and the other two
            // keep whatever the converter set.
            if (canChangeWatchlistState)
            {
                contentItem.CanChangeWatchlistState = true;
                contentItem.IsOnWatchlist = false;
                contentItem.IsChangingState = false;
            }
            else
            {
                contentItem.CanChangeWatchlistState = false;
            }

            return contentItem;
        }

        /// <summary>
        /// Builds the app person without links or participation parts, which GetPersonAsync adds
        /// afterwards; images and runtime stay null.
        /// </summary>
        internal Person GetPerson(Models.Tenant.Persons.Person person)
        {
            // Create metadata summary.
            List<string> metadata = new List<string>();
            if (person.Birthdate != null)
            {
                // Only the year is shown, so a birthdate in 1950 with place Paris gives "* 1950
                // Paris"; a blank place is left out.
                string life = string.Format("* {0}", person.Birthdate.Value.Year);
                if (!string.IsNullOrWhiteSpace(person.Birthplace))
                    life = life + " " + person.Birthplace;
                metadata.Add(life);
            }
            if (person.DayOfDeath != null)
            {
                string death = string.Format("† {0}", person.DayOfDeath.Value.Year);
                if (!string.IsNullOrWhiteSpace(person.PlaceOfDeath))
                    death = death + " " + person.PlaceOfDeath;
                metadata.Add(death);
            }
            string metadataSummary = null;
            // Two entries are joined with a spaced bar, as in "* 1950 Paris  |  † 2010"; with no
            // dates the summary stays null rather than empty.
            if (metadata.Any())
                metadataSummary = string.Join("  |  ", metadata);

            // Create name.
            string name = person.LastName;
            // LastName needs at least one character, because Substring(0, 1) throws otherwise.
            string monogram = person.LastName.Substring(0, 1).ToUpperInvariant();
            // A first name is put in front: "Jane" and "Doe" give the name "Jane Doe" and the
            // monogram "JD". Without one, both come from the last name only, "Doe" and "D".
            if (!string.IsNullOrWhiteSpace(person.FirstName))
            {
                name = person.FirstName + " " + name;
                monogram = person.FirstName.Substring(0, 1).ToUpperInvariant() + monogram;
            }

            // Indicator.
            TextIndicator indicator = new TextIndicator()
            {
                Title = monogram
            };

            // The name serves as both titles, the date line as both metadata summaries and the
            // teaser, and the biography as the summary.
            return new Person()
            {
                Id = person.Id,
                Gender = GetGender(person.Gender),
                Name = name,
                Monogram = monogram,
                BirthAndDeathDates = metadataSummary,
                Biography = person.Biography,

                FullTitle = name,
                ShortTitle = name,

                FullMetadataSummary = metadataSummary,
                ShortMetadataSummary = metadataSummary,

                Teaser = metadataSummary,
                Summary = person.Biography,

                Runtime = null,

                Indicator = indicator,

                ThumbnailImage = null,
                TeaserImage = null,
                PortraitCoverImage = null,
                LandscapeCoverImage = null,
                BackgroundImage = null
            };
        }

        /// <summary>
        /// Converts a credit entry; it throws through GetParticipantKind if the entry's kind has no
        /// mapping.
        /// </summary>
        internal Participant GetParticipant(Models.Tenant.Persons.Participant participant)
        {
            return new Participant()
            {
                Person = GetPerson(participant.Person),
                Kind = GetParticipantKind(participant.Kind),
                Description = participant.Description
            };
        }

        #endregion

        #region Person

        /// <summary>
        /// Returns the person with its links already set; its participation parts are filled later
        /// by the loader passed to the lazy list.
        /// </summary>
        public async Task<Person> GetPersonAsync(string idOrUriId)
        {
            var tenant = await vodService.GetTenantAsync(); // Load before access token for faster authentication.
            var accessToken = await vodService.Authentication.GetAccessTokenAsync();

            // Page size for every participation request; the first-page request and the skip
            // arithmetic for later pages both use it, so the pages line up.
            int take = 24;

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/persons/" + idOrUriId);
            // The scheme comes from the stored "TokenType" value and the parameter is the access
            // token; every request below builds this header the same way.
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(vodService.Configuration.CurrentLanguage.ToLowerInvariant()));

            Models.Tenant.Persons.Person person;
            Person result;

            // Any failure in this block, including the status-code ServiceException thrown just
            // below, is rethrown wrapped in a new ServiceException.
            try
            {
                var response = await vodService.HttpClient.SendAsync(requestMessage);

                if (!response.IsSuccessStatusCode)
                    throw new ServiceException(response.StatusCode);

                var json = await response.Content.ReadAsStringAsync();
                person = JsonConvert.DeserializeObject<Models.Tenant.Persons.Person>(json);

                result = GetPerson(person);

                // Links.
                List<Link> furtherLinks = new List<Link>();
                // Links are added in a fixed order, IMDb then TMDb then Filmportal, and only for
                // URLs the tenant supplied, so the list can be empty but is not null.
                if (person.ImdbUrl != null)
                {
                    furtherLinks.Add(new Link()
                    {
                        Title = vodService.Localization.Get("Services:Vod:ImdbTitle"),
                        Target = await vodService.GetTargetAsync(person.ImdbUrl)
                    });
                }
                if (person.TmdbUrl != null)
                {
                    furtherLinks.Add(new Link()
                    {
                        Title = vodService.Localization.Get("Services:Vod:TmdbTitle"),
                        Target = await vodService.GetTargetAsync(person.TmdbUrl)
                    });
                }
                if (person.FilmportalUrl != null)
                {
                    furtherLinks.Add(new Link()
                    {
                        Title = vodService.Localization.Get("Services:Vod:FilmportalTitle"),
                        Target = await vodService.GetTargetAsync(person.FilmportalUrl)
                    });
                }
                result.FurtherLinks = furtherLinks;
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }

            // Participations.
            ActionBlock<int> loadParticipations = null;
            // Queue of kinds still to query, taken from the front by the loader, so each kind is
            // requested at most once.
            List<Models.Tenant.Persons.ParticipantKind> remainingPartipantKinds = person.ParticipantKinds.ToList();

            // Starts with count 0 and no items; the count becomes nonzero only at the end of the
            // method, after the ActionBlock below is assigned.
            result.ParticipationParts = new LazyList<ParticipationPart>(0, index => loadParticipations.Post(index),
                new List<ParticipationPart>()
            );

            // ActionBlock runs one message at a time by default, so two loads never change the
            // kind queue at once.
            loadParticipations = new ActionBlock<int>(async index =>
            {
                // Indexes out of range, or already filled, are ignored, so repeated posts for the
                // same slot do no extra work.
                if (index >= 0 && index < result.ParticipationParts.Count && result.ParticipationParts[index] == null)
                {
                    // Any failure, such as a failed status or an unmapped kind, is swallowed and
                    // the slot stays null. Kinds already taken from the queue are not requested
                    // again.
                    try
                    {
                        // Kinds are taken from the front until one has items; kinds with a total
                        // count of zero are dropped without producing a part.
                        while (remainingPartipantKinds.Any())
                        {
                            var participantKind = remainingPartipantKinds[0];

                            remainingPartipantKinds = remainingPartipantKinds.Skip(1).ToList();

                            // A token is fetched again for each request, since these loads can run
                            // after GetPersonAsync has returned.
                            var accessTokenParticipations = await vodService.Authentication.GetAccessTokenAsync();

                            // The first request for a kind asks for the first page plus the total
                            // count, which sets the size of the item list.
                            string participantsUri = string.Format("{0}/{1}/persons/{2}/participations?participantKind={3}&take={4}&totalCount=true",
                                vodService.Configuration.TenantApiUri,
                                tenant.Id,
                                result.Id,
                                participantKind,
                                take
                            );
                            var requestMessageParticipants = new HttpRequestMessage(HttpMethod.Get, participantsUri);
                            requestMessageParticipants.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), accessTokenParticipations);
                            requestMessageParticipants.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(vodService.Configuration.CurrentLanguage.ToLowerInvariant()));

                            var responseParticipants = await vodService.HttpClient.SendAsync(requestMessageParticipants);

                            responseParticipants.EnsureSuccessStatusCode();

                            var jsonParticipants = await responseParticipants.Content.ReadAsStringAsync();
                            var participationResult = JsonConvert.DeserializeObject<Participations>(jsonParticipants);

                            if (participationResult.TotalCount.Value != 0)
                            {
                                // Same capture pattern as the outer loader: declared null first,
                                // and assigned after the list that refers to it.
                                ActionBlock<int> loadContentItems = null;
                                // Sized to the total count and seeded with the first page;
                                // loadContentItems fills the slots after it.
                                LazyList<IContentItem> contentItems = new LazyList<IContentItem>(participationResult.TotalCount.Value, itemIndex => loadContentItems.Post(itemIndex),
                                    participationResult.Items.Select(p => GetParticipation(p, tenant.Features.Contains(Feature.Watchlist)))
                                );

                                loadContentItems = new ActionBlock<int>(async contentItemIndex =>
                                {
                                    if (contentItemIndex >= 0 && contentItemIndex < contentItems.Count && contentItems[contentItemIndex] == null)
                                    {
                                        try
                                        {
                                            var accessTokenItems = await vodService.Authentication.GetAccessTokenAsync();

                                            // Rounds the index down to the start of its page. For
                                            // example, index 50 with take 24 gives floor(50 / 24)
                                            // = 2 and skip 48, so items 48 to 71 are fetched.
                                            var skip = take * (int)Math.Floor(1.0 * contentItemIndex / take);

                                            // Unlike the first request, this one omits totalCount,
                                            // since the list size was fixed from the first
                                            // response.
                                            string itemsUri = string.Format("{0}/{1}/persons/{2}/participations?participantKind={3}&take={4}&skip={5}",
                                            vodService.Configuration.TenantApiUri,
                                            tenant.Id,
                                            result.Id,
                                            participantKind,
                                            take,
                                            skip
                                            );
                                            var requestMessageItems = new HttpRequestMessage(HttpMethod.Get, itemsUri);
                                            requestMessageItems.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), accessTokenItems);
                                            requestMessageItems.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(vodService.Configuration.CurrentLanguage.ToLowerInvariant()));

                                            var responseItems = await vodService.HttpClient.SendAsync(requestMessageItems);

                                            // A failed status throws here and the catch below
                                            // drops the error, leaving the page's slots null so
                                            // that a later post for them loads again.
                                            responseItems.EnsureSuccessStatusCode();

                                            var jsonItems = await responseItems.Content.ReadAsStringAsync();
                                            var participantItemsResult = JsonConvert.DeserializeObject<Participations>(jsonItems);

                                            // The whole page is written from slot skip on, so
                                            // asking for one missing item also fills its
                                            // neighbours in that page.
                                            contentItems.SetRange(skip, participantItemsResult.Items.Select(p => GetParticipation(p, tenant.Features.Contains(Feature.Watchlist))));
                                        }
                                        catch
                                        {
                                            // No information available.
                                        }
                                    }
                                });

                                var participationPart = new ParticipationPart()
                                {
                                    Kind = GetParticipantKind(participantKind),
                                    ContentItems = contentItems
                                };

                                // If kinds remain, a null slot is kept after the new part so that
                                // asking for index + 1 posts the next load. For example, with
                                // Actor, Director and Writer where Director is empty, index 0
                                // gives [Actor, null]; index 1 skips Director and gives [Actor,
                                // Writer] with count 2.
                                if (remainingPartipantKinds.Any() == false)
                                {
                                    result.ParticipationParts.SetCount(index + 1);
                                    result.ParticipationParts.SetRange(index, new List<ParticipationPart>() { participationPart });
                                }
                                else
                                {
                                    result.ParticipationParts.SetCount(index + 2);
                                    result.ParticipationParts.SetRange(index, new List<ParticipationPart>() { participationPart, null });
                                }

                                return;
                            }
                        }

                        // Reached when every remaining kind had zero items: the trailing
                        // placeholder slot is removed, so a count of 2 drops to 1.
                        result.ParticipationParts.SetCount(result.ParticipationParts.Count - 1);
                    }
                    catch
                    {
                        // No information available.
                    }
                }
            });
            // Sets count 1 when the person has any participant kind and 0 otherwise; this runs
            // last, after loadParticipations is assigned, so a first load can be posted.
            result.ParticipationParts.SetCount(Math.Min(1, remainingPartipantKinds.Count()));

            return result;
        }

        #endregion
    }
}

/*
 * Sends analytics events (activity, playback progress, playback minutes and impressions) to an
 * events endpoint whose URI and credentials come from a tenant events session. GetSessionAsync
 * creates that session with a POST to the tenant API and caches it until less than the configured
 * refresh margin of its lifetime remains. Each sender builds a JSON array, fetches the session and
 * POSTs the array with the session's token. Senders swallow every error and retry after 10 seconds
 * until their retry count runs out. PlaybackTracker instances are created here and drive the
 * internal senders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PrileFen.App.Common.Services.Vod.Models.Events;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Events;

namespace PrileFen.App.Common.Services.Vod.Events
{
    public class EventsService
    {
        readonly VodService vodService;

        /// <summary>
        /// Cached events session. It is only valid while endpointTokenExpiration is far enough in
        /// the future.
        /// </summary>
        Session cachedSession;
        /// <summary>
        /// UTC time when the cached session's token expires. MinValue forces a fresh session on the
        /// first call and after any failure.
        /// </summary>
        DateTime endpointTokenExpiration = DateTime.MinValue;
        /// <summary>
        /// UTC time of the last successful activity send, used to throttle activity events. It
        /// stays at MinValue until the first send succeeds.
        /// </summary>
        DateTime lastActiveDateTime = DateTime.MinValue;

        internal EventsService(VodService vodService)
        {
            this.vodService = vodService;
        }

        /// <summary>
        /// Returns the cached session while its remaining lifetime exceeds Events.RefreshTimeSpan.
        /// For example, with ExpiresIn of 3600 a session is reused until less than RefreshTimeSpan
        /// of that hour remains, and the next call then requests a new one.
        /// </summary>
        async Task<Session> GetSessionAsync()
        {
            try
            {
                // cache session
                if (endpointTokenExpiration - DateTime.UtcNow > vodService.Configuration.Events.RefreshTimeSpan)
                    return cachedSession;

                // get tenant
                var tenant = await vodService.GetTenantAsync();

                // get access token
                var accessToken = await vodService.Authentication.GetAccessTokenAsync();

                // get tenant events session
                var requestMessage = new HttpRequestMessage(HttpMethod.Post, $"{vodService.Configuration.TenantApiUri}/{tenant.Id}/events/sessions");
                // The session request itself is authorized with the user's access token and the
                // stored token type. The event posts later use the session's own token instead.
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
                var responseMessage = await vodService.HttpClient.SendAsync(requestMessage);
                responseMessage.EnsureSuccessStatusCode();
                var content = await responseMessage.Content.ReadAsStringAsync();

                // cache session
                cachedSession = JsonConvert.DeserializeObject<Session>(content);
                // The expiry is computed from the client clock at the moment the response arrives,
                // adding ExpiresIn seconds.
                endpointTokenExpiration = DateTime.UtcNow.AddSeconds(cachedSession.ExpiresIn);

                return cachedSession;
            }
            catch
            {
                // On any failure the cache is cleared before rethrowing, so the next caller
                // requests a new session instead of reusing one that may be stale.
                cachedSession = null;
                endpointTokenExpiration = DateTime.MinValue;

                throw;
            }
        }

        /// <summary>
        /// Skips the send when the last success lies within Events.ActiveTimeSpan. The timestamp is
        /// only updated after a successful POST, so failed attempts do not start the throttle
        /// window.
        /// </summary>
        async Task SendActivityAsync(int retryCount)
        {
            try
            {
                // do not send event if the last one was within max timespan
                if (DateTime.UtcNow - lastActiveDateTime < vodService.Configuration.Events.ActiveTimeSpan)
                    return;

                var eventSession = await GetSessionAsync();

                var activityEvents = new List<ActivityEvent>
                {
                    new ActivityEvent
                    {
                        ActivitySessionId = eventSession.ActivitySessionId,
                    },
                };
                var json = JsonConvert.SerializeObject(activityEvents);

                var requestMessage = new HttpRequestMessage(HttpMethod.Post, eventSession.EndpointUri);
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(eventSession.TokenType, eventSession.AccessToken);
                requestMessage.Content = new StringContent(json, Encoding.UTF8, "application/json");
                var responseMessage = await vodService.HttpClient.SendAsync(requestMessage);
                responseMessage.EnsureSuccessStatusCode();

                lastActiveDateTime = DateTime.UtcNow;
            }
            catch
            {
                // event should never lead to a serious error in client
                --retryCount;

                // retry 10s after error
                if (retryCount > 0)
                {
                    // With a starting count of 3, the first failure leaves 2 and the next leaves
                    // 1, each time retrying after 10 s; the third failure leaves 0 and stops. That
                    // gives three attempts in all, and the error is never rethrown.
                    await Task.Delay(10000);
                    await SendActivityAsync(retryCount);
                }
            }
        }

        internal async Task SendPlaybackProgressAsync(string videoSessionId, double playbackProgress, int retryCount)
        {
            try
            {
                // check if tenant supports playback progress events
                var tenant = await vodService.GetTenantAsync();
                // Tenants without the PlaybackProgress feature get no progress events. The method
                // returns quietly, without retrying and without raising the continue-watching
                // update.
                if (!tenant.Features.Contains(Feature.PlaybackProgress))
                    return;

                var playbackProgressEvents = new List<PlaybackProgressEvent>
                {
                    new PlaybackProgressEvent
                    {
                        VideoSessionId = videoSessionId,
                        PlaybackProgress = playbackProgress
                    }
                };
                var content = JsonConvert.SerializeObject(playbackProgressEvents);

                var eventSession = await GetSessionAsync();

                var requestMessage = new HttpRequestMessage(HttpMethod.Post, eventSession.EndpointUri);
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(eventSession.TokenType, eventSession.AccessToken);
                requestMessage.Content = new StringContent(content, Encoding.UTF8, "application/json");
                var responseMessage = await vodService.HttpClient.SendAsync(requestMessage);
                responseMessage.EnsureSuccessStatusCode();

                // update continue watching table
                vodService.ContinueWatching.UpdateContinueWatching();
            }
            catch
            {
                // event should never lead to a serious error in client
                --retryCount;

                // retry 10s after error
                if (retryCount > 0)
                {
                    await Task.Delay(10000);
                    await SendPlaybackProgressAsync(videoSessionId, playbackProgress, retryCount);
                }
            }
        }

        /// <summary>
        /// Posts a single playback event for the session. PlaybackTracker sends one for each
        /// counted minute of playback, except the minute reported as an impression, and one more
        /// when playback finishes.
        /// </summary>
        internal async Task SendPlaybackAsync(string videoSessionId, int retryCount)
        {
            try
            {
                var playbackEvents = new List<PlaybackEvent>
                {
                    new PlaybackEvent
                    {
                        VideoSessionId = videoSessionId,
                    }
                };
                var content = JsonConvert.SerializeObject(playbackEvents);

                var eventSession = await GetSessionAsync();

                var requestMessage = new HttpRequestMessage(HttpMethod.Post, eventSession.EndpointUri);
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(eventSession.TokenType, eventSession.AccessToken);
                requestMessage.Content = new StringContent(content, Encoding.UTF8, "application/json");
                var responseMessage = await vodService.HttpClient.SendAsync(requestMessage);
                responseMessage.EnsureSuccessStatusCode();
            }
            catch
            {
                // event should never lead to a serious error in client
                --retryCount;

                // retry 10s after error
                if (retryCount > 0)
                {
                    await Task.Delay(10000);
                    await SendPlaybackAsync(videoSessionId, retryCount);
                }
            }
        }

        /// <summary>
        /// Posts a single impression event. PlaybackTracker sends it once per session, at minute 1
        /// for videos shorter than 300 s and at minute 5 otherwise.
        /// </summary>
        internal async Task SendImpressionAsync(string videoSessionId, int retryCount)
        {
            try
            {
                var impressionEvents = new List<ImpressionEvent>
                {
                    new ImpressionEvent
                    {
                        VideoSessionId = videoSessionId,
                    }
                };
                var content = JsonConvert.SerializeObject(impressionEvents);

                var eventSession = await GetSessionAsync();

                var requestMessage = new HttpRequestMessage(HttpMethod.Post, eventSession.EndpointUri);
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(eventSession.TokenType, eventSession.AccessToken);
                requestMessage.Content = new StringContent(content, Encoding.UTF8, "application/json");
                var responseMessage = await vodService.HttpClient.SendAsync(requestMessage);
                responseMessage.EnsureSuccessStatusCode();
            }
            catch
            {
                // event should never lead to a serious error in client
                --retryCount;

                // retry 10s after error
                if (retryCount > 0)
                {
                    await Task.Delay(10000);
                    await SendImpressionAsync(videoSessionId, retryCount);
                }
            }
        }

        /// <summary>
        /// Reports a playback that happened outside the tracked player as one batch: one impression
        /// followed by numberOfMinutes playback events. For example, 3 minutes yields a
        /// four-element array, and 0 sends only the impression.
        /// </summary>
        internal async Task SendExternalPlaybackAsync(string videoSessionId, int numberOfMinutes, int retryCount)
        {
            try
            {
                var events = new List<object>
                {
                    new ImpressionEvent
                    {
                        VideoSessionId = videoSessionId,
                    }
                };
                events.AddRange(
                    Enumerable.Range(0, numberOfMinutes).Select(_ => new PlaybackEvent
                    {
                        VideoSessionId = videoSessionId,
                    }).ToList()
                );
                var content = JsonConvert.SerializeObject(events);

                var eventSession = await GetSessionAsync();

                var requestMessage = new HttpRequestMessage(HttpMethod.Post, eventSession.EndpointUri);
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(eventSession.TokenType, eventSession.AccessToken);
                requestMessage.Content = new StringContent(content, Encoding.UTF8, "application/json");
                var responseMessage = await vodService.HttpClient.SendAsync(requestMessage);
                responseMessage.EnsureSuccessStatusCode();
            }
            catch
            {
                // event should never lead to a serious error in client
                --retryCount;

                // retry 10s after error
                if (retryCount > 0)
                {
                    await Task.Delay(10000);
                    await SendExternalPlaybackAsync(videoSessionId, numberOfMinutes, retryCount);
                }
            }
        }

        /// <summary>
        /// The public entry point starts the activity send with a budget of three attempts.
        /// </summary>
        public async Task SendActivityAsync()
        {
            await SendActivityAsync(3);
        }

        /// <summary>
        /// Each tracker is bound to one video session and its runtime in seconds.
        /// </summary>
        public PlaybackTracker GetPlaybackTracker(string videoSessionId, double runtime)
        {
            return new PlaybackTracker(this, videoSessionId, runtime);
        }
    }
}

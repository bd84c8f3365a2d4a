// Part of the stand-in for the VOD backend: the tenant API, the tenant-group API and the events endpoint.
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using static VodServer.Catalogue;

namespace VodServer;

public static class Endpoints
{
    private enum Access
    {
        Group,
        Tenant,
        User,
    }

    private sealed record ContactFormBody(bool SendToTenantGroup, string Name, string EmailAddress, string Message);
    private sealed record EmailBody(string EmailAddress);
    private sealed record ProfileBody(string Name, string CountryId, string CorrespondenceLanguageIsoCode);
    private sealed record PinBody(string NewPin, int? NewPinStartingAge);
    private sealed record UserNameBody(string NewUserName);
    private sealed record PasswordBody(string OldPassword, string NewPassword);
    private sealed record PublishingBody(bool IsPublic);


    private static readonly Regex EmailAddress = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

    public static void Map(WebApplication app)
    {
        void On(string method, string pattern, Func<Ctx, Task<object>> handler, Access access = Access.User) =>
            app.MapMethods((access == Access.Group ? "/tenant-group-api/{groupId}" : "/tenant-api/{tenantId}") + pattern, new[] { method },
                (HttpContext h, VodState s) => RunAsync(h, s, access, handler));
        void Get(string pattern, Func<Ctx, object> handler, Access access = Access.User) => On("GET", pattern, c => Task.FromResult(handler(c)), access);

        // Tenant group (no sign-in)
        Get("", c => new { id = c.Seed.TenantGroup.Id, displayName = c.L(c.Seed.TenantGroup.DisplayName), logo = Logo(c, c.Seed.TenantGroup.Id, null), highlightColor = c.Seed.TenantGroup.HighlightColor }, Access.Group);
        Get("/sign-in", c => new
        {
            information = c.L(c.Seed.TenantGroup.SignInInformation),
            tenants = c.Seed.Tenants.Select(t => new { id = t.Id, clients = new { web = new { domain = t.Domain } }, displayName = c.L(t.DisplayName), displayCategory = c.L(t.DisplayCategory), logo = Logo(c, t.Id, t.LogoExtensionColor) }),
        }, Access.Group);

        // Tenant and sign-in methods (no sign-in)
        Get("", Tenant, Access.Tenant);
        Get("/sign-in", c => new
        {
            local = new { displayName = c.L(c.Tenant.SignIn.Local.DisplayName), information = c.L(c.Tenant.SignIn.Local.Information), userNameKind = c.Tenant.SignIn.Local.UserNameKind },
            delegated = c.Tenant.SignIn.Delegated.Select(p => new { provider = p.Provider, displayName = c.L(p.DisplayName), information = c.L(p.Information), userNameKind = p.UserNameKind, passwordKind = p.PasswordKind }),
            external = c.Tenant.SignIn.External.Select(p => new { provider = p.Provider, displayName = c.L(p.DisplayName), information = c.L(p.Information) }),
        }, Access.Tenant);

        // Navigation, contact and the static pages
        Get("/navigation", c => c.Out(c.Tenant.Navigation));
        Get("/contact", c => new { information = c.L(c.Tenant.Contact.Information), tenantGroup = c.Tenant.Contact.ToTenantGroup ? new { displayName = c.L(c.Seed.TenantGroup.DisplayName) } : null });
        On("POST", "/contact", async c =>
        {
            var form = await c.Body<ContactFormBody>();
            if (string.IsNullOrWhiteSpace(form.Name) || string.IsNullOrWhiteSpace(form.Message) || !EmailAddress.IsMatch(form.EmailAddress ?? "")
                || (form.SendToTenantGroup && !c.Tenant.Contact.ToTenantGroup))
            {
                throw new Fail(400);
            }

            c.Tenant.ContactMessages.Add(new { form, from = c.User.UserName, received = DateTime.UtcNow });
            return null;
        });
        Get("/frequently-asked-questions", c => c.Out(c.Tenant.FrequentlyAskedQuestions));
        Get("/about-us", c => c.Out(c.Tenant.AboutUs));
        Get("/cooperations", c => c.Out(Feature(c, "Cooperations", c.Tenant.Cooperations)));
        Get("/privacy-policy", c => c.Out(c.Tenant.PrivacyPolicy));
        Get("/terms-of-use", c => c.Out(c.Tenant.TermsOfUse));
        Get("/imprint", c => c.Out(c.Tenant.Imprint));
        Get("/newsletters", c => c.Out(Feature(c, "Newsletters", c.Tenant.Newsletters)));
        On("POST", "/newsletters/{id}/subscribe", c => NewsletterAsync(c, true));
        On("POST", "/newsletters/{id}/unsubscribe", c => NewsletterAsync(c, false));

        // Profile
        Get("/profile", Profile);
        On("POST", "/profile", UpdateProfileAsync);
        On("POST", "/profile/pin", UpdatePinAsync);
        On("POST", "/profile/account/local/user-name", UpdateUserNameAsync);
        On("POST", "/profile/account/local/password", UpdatePasswordAsync);
        On("POST", "/profile/accept-terms-and-conditions", c =>
        {
            c.User.TermsAccepted = true;
            return Task.FromResult<object>(null);
        });

        // Pages and genres
        Get("/pages/{id}", Page);
        Get("/genres", c => Genres(c, c.Seed.Genres.Select(g => g.Id)));

        // Collections, movies, series, seasons, episodes, persons
        Get("/collections/{id}", c => Wire(c, Find(c, "Collection")));
        Get("/collections/{id}/items", c => Members(c, Find(c, "Collection")).Select(i => Wrap(c, i)).ToList());
        Get("/collections/{id}/suggestions", c =>
        {
            var collection = Feature(c, "Suggestions", Find(c, "Collection"));
            return Suggestions(c, Members(c, collection), Members(c, collection).Append(collection));
        });
        Get("/movies/{id}", c => Wire(c, Find(c, "Movie")));
        Get("/movies/{id}/suggestions", c =>
        {
            var movie = Feature(c, "Suggestions", Find(c, "Movie"));
            return Suggestions(c, new[] { movie }, new[] { movie });
        });
        Get("/episodes/{id}", c => Wire(c, Find(c, "Episode")));
        Get("/episodes/{id}/suggestions", c =>
        {
            var episode = Feature(c, "Suggestions", Find(c, "Episode"));
            return Suggestions(c, new[] { episode }, new[] { episode.SeriesItem });
        });
        Get("/seasons/{id}", c => Wire(c, Find(c, "Season")));
        Get("/seasons/{id}/episodes", c => Find(c, "Season").AllEpisodes.Select(e => Wire(c, e)).ToList());
        Get("/series/{id}/seasons", c => Find(c, "Series").Seasons.OrderBy(s => s.Number).Select(s => Wire(c, s)).ToList());
        Get("/seasons/{id}/current-episode", c =>
        {
            var episodes = Find(c, "Season").AllEpisodes.ToList();
            return Wire(c, episodes.FirstOrDefault(e => !IsFinished(c, e)) ?? episodes.First());
        });
        Get("/series/{id}/current-episode", c =>
        {
            var series = Find(c, "Series");
            return Wire(c, Resume(c, series) ?? series.AllEpisodes.First());
        });
        Get("/series/{id}/episodes/{episodeId}/next", c =>
        {
            var episode = c.Seed.Find(c.R("episodeId"), "Episode");
            if (episode == null || episode.SeriesItem != Find(c, "Series"))
            {
                throw new Fail(404);
            }

            return Next(episode) is { } next ? Wire(c, next) : Results.NoContent();
        });
        Get("/persons/{id}", c => Wire(c, Find(c, "Person")));
        Get("/persons/{id}/participations", Participations);

        // Playback URIs
        Get("/movies/{id}/video-uri", c => VideoUri(c, Find(c, "Movie")));
        Get("/episodes/{id}/video-uri", c => VideoUri(c, Find(c, "Episode")));
        Get("/movies/{id}/trailer-uri", c => TrailerUri(c, Find(c, "Movie")));
        Get("/seasons/{id}/trailer-uri", c => TrailerUri(c, Find(c, "Season")));
        Get("/movies/{id}/bonus-videos/{bonusVideoId}/video-uri", c => BonusVideoUri(c, Find(c, "Movie")));
        Get("/seasons/{id}/bonus-videos/{bonusVideoId}/video-uri", c => BonusVideoUri(c, Find(c, "Season")));

        // Search
        Get("/search", Search);
        Get("/search/suggest", Suggest);

        // Library: watchlist, continue watching, rentals, purchases
        Get("/watchlist", Watchlist);
        foreach (var (path, kind) in new[] { ("movies", "Movie"), ("series", "Series"), ("collections", "Collection") })
        {
            On("PUT", "/watchlist/" + path + "/{id}", c => Task.FromResult(ChangeWatchlist(c, kind, true)));
            On("DELETE", "/watchlist/" + path + "/{id}", c => Task.FromResult(ChangeWatchlist(c, kind, false)));
        }

        On("POST", "/watchlist/publishing-state", async c =>
        {
            Require(c, "Watchlist");
            var update = await c.Body<PublishingBody>();
            c.User.PublicWatchlistId = update.IsPublic ? c.User.PublicWatchlistId ?? VodState.NewId(9) : null;
            return new { publicId = c.User.PublicWatchlistId };
        });
        Get("/continue-watching", ContinueWatching);
        On("DELETE", "/continue-watching/movies/{id}", c => Task.FromResult(RemoveFromContinueWatching(c, new[] { Find(c, "Movie") })));
        On("DELETE", "/continue-watching/series/{id}", c => Task.FromResult(RemoveFromContinueWatching(c, Find(c, "Series").AllEpisodes)));
        Get("/video-rentals", Rentals);
        Get("/video-purchases", Purchases);

        // Events
        On("POST", "/events/sessions", c =>
        {
            var token = VodState.NewId(32);
            var session = new EventSession(c.Tenant, c.User, VodState.NewId(12), DateTime.UtcNow.AddSeconds(c.S.Auth.EventSessionLifetime));
            c.S.EventSessions[token] = session;
            return Task.FromResult<object>(new { endpointUri = c.Base + "/events", tokenType = "Bearer", accessToken = token, expiresIn = c.S.Auth.EventSessionLifetime, activitySessionId = session.ActivitySessionId });
        });
        app.MapPost("/events", EventsAsync);
        app.MapGet("/events", async (HttpContext h, VodState s) =>
        {
            await s.Gate.WaitAsync();
            try
            {
                return EventSessionOf(h, s) is { } session ? Results.Json(session.User.EventCounts) : Results.Unauthorized();
            }
            finally
            {
                s.Gate.Release();
            }
        });

        app.MapGet("/images/{name}", (string name) => Images.Get(name));
    }

    private static async Task<IResult> RunAsync(HttpContext h, VodState s, Access access, Func<Ctx, Task<object>> handler)
    {
        await s.Gate.WaitAsync();
        try
        {
            var c = new Ctx { S = s, Http = h, Lang = Language(h) };
            if (access == Access.Group)
            {
                if (s.Seed.TenantGroup.Id != c.R("groupId"))
                {
                    return Results.NotFound();
                }
            }
            else if ((c.Tenant = s.Seed.Tenants.FirstOrDefault(t => t.Id == c.R("tenantId"))) == null)
            {
                return Results.NotFound();
            }

            if (access == Access.User)
            {
                var grant = Auth.Bearer(s, h);
                if (grant == null || grant.Tenant != c.Tenant)
                {
                    h.Response.Headers.WWWAuthenticate = "Bearer";
                    return Results.Unauthorized();
                }

                c.User = grant.User;
                if (!c.User.TermsAccepted && !h.Request.Path.Value.EndsWith("/accept-terms-and-conditions"))
                {
                    return Results.StatusCode(403);
                }
            }

            var result = await handler(c);
            return result switch
            {
                IResult r => r,
                null => Results.Ok(),
                _ => Results.Json(result),
            };
        }
        catch (Fail fail)
        {
            return fail.Body == null ? Results.StatusCode(fail.Status) : Results.Json(fail.Body, statusCode: fail.Status);
        }
        finally
        {
            s.Gate.Release();
        }
    }

    /// <summary>The first language of the Accept-Language header, e.g. "en" of "en-GB,de;q=0.8"; English without one.</summary>
    private static string Language(HttpContext h)
    {
        var first = h.Request.Headers.AcceptLanguage.ToString().Split(',')[0].Split(';')[0].Split('-')[0].Trim().ToLowerInvariant();
        return first.Length == 2 ? first : "en";
    }

    /// <summary>404 when the tenant does not have the feature.</summary>
    private static void Require(Ctx c, string feature)
    {
        if (!c.Tenant.Has(feature))
        {
            throw new Fail(404);
        }
    }

    private static T Feature<T>(Ctx c, string feature, T value)
    {
        Require(c, feature);
        return value;
    }

    /// <summary>The item of the route's {id} (id or URI id) of that kind, or 404 when the tenant does not offer it.</summary>
    private static Item Find(Ctx c, string kind) =>
        c.Seed.Find(c.R("id"), kind) is { } item && c.Available(item) ? item : throw new Fail(404);

    private static List<Item> Members(Ctx c, Item collection) =>
        collection.Items.Select(id => c.Seed.Items.GetValueOrDefault(id)).Where(i => i != null && c.Available(i)).ToList();

    private static object Logo(Ctx c, string name, string leftExtensionColor) => new
    {
        darkUri = c.Base + "/images/logo-" + name + "-dark.svg",
        lightUri = c.Base + "/images/logo-" + name + "-light.svg",
        isFullSize = false,
        leftExtensionColor,
    };

    private static object Paged<T>(Ctx c, IEnumerable<T> items, Func<T, object> wire, params (string, object)[] more)
    {
        var list = items.ToList();
        var result = Obj(more.Append(("results", (object)list.Skip(c.Int("skip") ?? 0).Take(c.Int("take") ?? 24).Select(wire).ToList())).ToArray());
        if (c.Bool("totalCount"))
        {
            result["totalCount"] = list.Count;
        }

        return result;
    }

    private static object Tenant(Ctx c)
    {
        var t = c.Tenant;
        return Obj(
            ("id", t.Id),
            ("features", t.Features),
            ("content", t.Content),
            ("landingPageId", t.LandingPageId),
            ("clients", new { web = Obj(("domain", t.Domain), ("parentDomain", t.ParentDomain)) }),
            ("primaryDisplayName", c.L(t.DisplayName)),
            ("secondaryDisplayName", c.L(t.SecondaryDisplayName)),
            ("primaryLogo", Logo(c, t.Id, t.LogoExtensionColor)),
            ("secondaryLogo", Logo(c, c.Seed.TenantGroup.Id, null)),
            ("highlightColor", t.HighlightColor),
            ("ageRecommendationProvider", c.L(t.AgeRecommendationProvider)));
    }

    private static async Task<object> NewsletterAsync(Ctx c, bool subscribe)
    {
        var newsletter = Feature(c, "Newsletters", c.Tenant.Newsletters).AsArray().FirstOrDefault(n => (string)n["id"] == c.R("id")) ?? throw new Fail(404);
        var address = (await c.Body<EmailBody>()).EmailAddress?.Trim().ToLowerInvariant() ?? "";
        if (!EmailAddress.IsMatch(address))
        {
            throw new Fail(400);
        }

        var id = (string)newsletter["id"];
        var subscribers = c.Tenant.NewsletterSubscribers.TryGetValue(id, out var set) ? set : c.Tenant.NewsletterSubscribers[id] = new();
        if (subscribe)
        {
            subscribers.Add(address);
        }
        else if (!subscribers.Remove(address))
        {
            throw new Fail(404);
        }

        return null;
    }

    private static object Profile(Ctx c)
    {
        var u = c.User;
        return new
        {
            name = u.Name,
            canChangeName = u.Provider == null,
            availableCountries = Countries(c, c.Seed.Countries.Keys),
            country = c.Seed.Countries.TryGetValue(u.Country, out var country) ? new { id = u.Country, name = c.L(country) } : null,
            availableCorrespondenceLanguageIsoCodes = c.Seed.CorrespondenceLanguages,
            correspondenceLanguageIsoCode = u.CorrespondenceLanguage,
            birthDate = u.BirthDate,
            canChangePin = u.CanChangePin,
            isPinSet = u.Pin != null,
            maximumPinStartingAge = c.Tenant.MaximumPinStartingAge,
            pinStartingAge = u.Pin != null ? u.PinStartingAge : null,
            isReauthenticationRequired = u.ReauthenticationRequired,
            isDeviceAuthorizationSupported = c.Tenant.DeviceAuthorization,
            account = new
            {
                local = u.Provider != null ? null : new
                {
                    userNameKind = c.Tenant.SignIn.Local.UserNameKind,
                    userName = u.UserName,
                    canChangeUserName = u.CanChangeUserName,
                    canChangePassword = u.CanChangePassword,
                    isUserNameVerified = u.IsUserNameVerified,
                },
            },
        };
    }

    private static async Task<object> UpdateProfileAsync(Ctx c)
    {
        var update = await c.Body<ProfileBody>();
        var nameChanged = update.Name != null && update.Name != c.User.Name;
        if ((nameChanged && (c.User.Provider != null || string.IsNullOrWhiteSpace(update.Name)))
            || (update.CountryId != null && !c.Seed.Countries.ContainsKey(update.CountryId))
            || (update.CorrespondenceLanguageIsoCode != null && !c.Seed.CorrespondenceLanguages.Contains(update.CorrespondenceLanguageIsoCode)))
        {
            throw new Fail(400);
        }

        c.User.Name = update.Name?.Trim() ?? c.User.Name;
        c.User.Country = update.CountryId ?? c.User.Country;
        c.User.CorrespondenceLanguage = update.CorrespondenceLanguageIsoCode ?? c.User.CorrespondenceLanguage;
        return null;
    }

    /// <summary>Sets the PIN and its starting age, or removes it (no new PIN); playback then asks for reauthentication.</summary>
    private static async Task<object> UpdatePinAsync(Ctx c)
    {
        var update = await c.Body<PinBody>();
        if ((update.NewPin != null && !Regex.IsMatch(update.NewPin, @"^\S{4,8}$")) || update.NewPinStartingAge < 0 || update.NewPinStartingAge > c.Tenant.MaximumPinStartingAge)
        {
            throw new Fail(400);
        }

        c.User.Pin = update.NewPin;
        c.User.PinStartingAge = update.NewPin == null ? null : update.NewPinStartingAge ?? c.User.PinStartingAge ?? 0;
        c.User.ReauthenticationRequired = true;
        return null;
    }

    private static async Task<object> UpdateUserNameAsync(Ctx c)
    {
        var update = await c.Body<UserNameBody>();
        var name = update.NewUserName?.Trim();
        if (c.User.Provider != null)
        {
            throw new Fail(403);
        }

        if (string.IsNullOrEmpty(name) || (c.Tenant.SignIn.Local.UserNameKind == "EmailAddress" && !EmailAddress.IsMatch(name)))
        {
            throw new Fail(400);
        }

        if (c.Tenant.Users.Any(u => u != c.User && u.Provider == null && string.Equals(u.UserName, name, StringComparison.OrdinalIgnoreCase)))
        {
            throw new Fail(409);
        }

        c.User.UserName = name;
        return null;
    }

    private static async Task<object> UpdatePasswordAsync(Ctx c)
    {
        var update = await c.Body<PasswordBody>();
        if (c.User.Provider != null)
        {
            throw new Fail(403);
        }

        if (update.OldPassword != c.User.Password || string.IsNullOrEmpty(update.NewPassword))
        {
            throw new Fail(400);
        }

        c.User.Password = update.NewPassword;
        return null;
    }

    private static object Page(Ctx c)
    {
        var page = c.Seed.Pages.FirstOrDefault(p => ((string)p["id"] == c.R("id") || (string)p["uriId"] == c.R("id")) && ForTenant(p)) ?? throw new Fail(404);
        var result = (JsonObject)c.Out(page);
        result.Remove("uriId");
        result["parts"] = c.Out(new JsonArray(page["parts"].AsArray().Where(ForTenant).Select(p => p.DeepClone()).ToArray()));
        return result;

        bool ForTenant(JsonNode node) => node["tenants"] is not JsonArray tenants || tenants.Any(t => (string)t == c.Tenant.Id);
    }

    private static object Participations(Ctx c)
    {
        var kind = c.Enum("participantKind", ParticipantKinds) ?? throw new Fail(400);
        var items = Roles(c, Find(c, "Person")).Where(r => r.Kind == kind).Select(r => r.Item).Distinct()
            .OrderByDescending(i => i.ReleaseDate ?? i.Seasons?.Min(s => s.ReleaseDate)).ThenBy(i => c.L(i.Title)).ToList();
        var result = Obj(("items", items.Skip(c.Int("skip") ?? 0).Take(c.Int("take") ?? 24).Select(i => Wrap(c, i)).ToList()));
        if (c.Bool("totalCount"))
        {
            result["totalCount"] = items.Count;
        }

        return result;
    }

    /// <summary>Refuses playback when the user must sign in again or when the item needs the PIN and the query has another.</summary>
    private static void CheckPlayback(Ctx c, Item rated)
    {
        if (c.User.ReauthenticationRequired)
        {
            throw new Fail(403, new { reason = "ReauthenticationNeeded" });
        }

        if (IsPinRequired(c, rated) && c.Q("pin") != c.User.Pin)
        {
            throw new Fail(403, new { reason = "PinInvalid" });
        }
    }

    private static object Streams(Ctx c, string id) => new
    {
        mpegDash = c.Base + "/streams/" + id + "/manifest.mpd",
        hls = c.Base + "/streams/" + id + "/master.m3u8",
        thumbnails = c.Base + "/streams/" + id + "/thumbnails.vtt",
    };

    /// <summary>The stream of a movie or episode; the first playback of a rental starts its rental period.</summary>
    private static object VideoUri(Ctx c, Item video)
    {
        if (StateKind(c, video) is not ("Active" or "ActiveRental"))
        {
            throw new Fail(400);
        }

        CheckPlayback(c, video);
        var rental = c.User.ActiveRental(video.Id);
        if (rental != null)
        {
            rental.Started ??= DateTime.UtcNow;
        }

        var session = VodState.NewId(12);
        c.S.VideoSessions[session] = new VideoSession(c.Tenant, c.User, video);
        var runtime = video.Runtime ?? 0;
        // The media's length rides along in the stream address: the player stand-in reads it from there,
        // as a real player would from the manifest.
        return Obj(
            ("mpegDash", c.Base + "/streams/" + video.Id + "/manifest.mpd?duration=" + runtime),
            ("hls", c.Base + "/streams/" + video.Id + "/master.m3u8?duration=" + runtime),
            ("thumbnails", c.Base + "/streams/" + video.Id + "/thumbnails.vtt"),
            ("playbackProgress", c.User.Progress.GetValueOrDefault(video.Id)?.Value),
            ("introStart", video.Kind == "Episode" ? 30.0 : null),
            ("introEnd", video.Kind == "Episode" ? 90.0 : null),
            ("creditsStart", runtime - Math.Max(60, runtime / 30)),
            ("widevineLicenseServerUri", c.Base + "/drm/widevine"),
            ("expirationDateTime", rental?.Expiration),
            ("videoSessionId", session));
    }

    private static object TrailerUri(Ctx c, Item item)
    {
        if (!item.Trailer)
        {
            throw new Fail(404);
        }

        CheckPlayback(c, item);
        return Streams(c, item.Id + "-trailer");
    }

    private static object BonusVideoUri(Ctx c, Item item)
    {
        var bonus = item.BonusVideos?.FirstOrDefault(b => b.Id == c.R("bonusVideoId")) ?? throw new Fail(404);
        CheckPlayback(c, item);
        return Streams(c, bonus.Id);
    }

    private static object Watchlist(Ctx c)
    {
        Require(c, "Watchlist");
        var entries = c.User.Watchlist.Select(w => (Entry: w, Item: c.Seed.Items.GetValueOrDefault(w.Id))).Where(w => w.Item != null && c.Available(w.Item));
        var ordered = c.Enum("sortOrder", "Title", "RecentlyAdded") == "Title"
            ? entries.OrderBy(w => c.L(w.Item.Title))
            : entries.OrderByDescending(w => w.Entry.Added);
        return Paged(c, ordered, w => Wrap(c, w.Item), ("publicId", c.User.PublicWatchlistId));
    }

    /// <summary>Adds (200; 400 when already there) or removes (200; 404 when not there) an item; 404 for an unknown item.</summary>
    private static object ChangeWatchlist(Ctx c, string kind, bool add)
    {
        Require(c, "Watchlist");
        var item = Find(c, kind);
        var entry = c.User.Watchlist.FirstOrDefault(w => w.Id == item.Id);
        if (add)
        {
            if (entry != null)
            {
                throw new Fail(400);
            }

            c.User.Watchlist.Add(new WatchlistEntry { Id = item.Id, Added = DateTime.UtcNow });
        }
        else if (entry == null || !c.User.Watchlist.Remove(entry))
        {
            throw new Fail(404);
        }

        return null;
    }

    /// <summary>Movies in progress and, per series, the episode to go on with; most recently watched first.</summary>
    private static object ContinueWatching(Ctx c)
    {
        Require(c, "PlaybackProgress");
        Progress Of(Item v) => c.User.Progress.GetValueOrDefault(v.Id);
        var movies = c.Seed.Movies.Where(m => c.Available(m) && Of(m) is { InContinueWatching: true, Value: < Finished })
            .Select(m => (Of(m).Updated, Item: (object)Wrap(c, m)));
        var series = c.Seed.Series.Where(c.Available)
            .Select(s => (Series: s, Watched: s.AllEpisodes.Where(e => Of(e) is { InContinueWatching: true }).ToList(), Resume: Resume(c, s)))
            .Where(s => s.Watched.Count > 0 && s.Resume != null)
            .Select(s => (Updated: s.Watched.Max(e => Of(e).Updated), Item: (object)Wrap(c, s.Resume, "Series", "episode")));
        return movies.Concat(series).OrderByDescending(x => x.Updated).Take(c.Int("take") ?? 24).Select(x => x.Item).ToList();
    }

    private static object RemoveFromContinueWatching(Ctx c, IEnumerable<Item> videos)
    {
        Require(c, "PlaybackProgress");
        var progress = videos.Select(v => c.User.Progress.GetValueOrDefault(v.Id)).Where(p => p is { InContinueWatching: true }).ToList();
        if (progress.Count == 0)
        {
            throw new Fail(404);
        }

        progress.ForEach(p => p.InContinueWatching = false);
        return null;
    }

    private static object Rentals(Ctx c)
    {
        Require(c, "Rentals");
        var includeExpired = c.Bool("includeExpiredRentals");
        var rentals = c.User.Rentals.Where(r => includeExpired || !r.IsExpired)
            .Select(r => (Rental: r, Video: c.Seed.Items.GetValueOrDefault(r.Video))).Where(r => r.Video != null && c.Available(r.Video));
        var ordered = c.Enum("sortOrder", "Title", "RentalDate") == "Title"
            ? rentals.OrderBy(r => c.L(r.Video.Title))
            : rentals.OrderByDescending(r => r.Rental.RentalDate);
        return Paged(c, ordered, r => new { video = Wire(c, r.Video) });
    }

    private static object Purchases(Ctx c)
    {
        Require(c, "Purchases");
        var purchases = c.User.Purchases.Select(p => (Purchase: p, Video: c.Seed.Items.GetValueOrDefault(p.Video))).Where(p => p.Video != null && c.Available(p.Video));
        var ordered = c.Enum("sortOrder", "Title", "PurchaseDate") == "Title"
            ? purchases.OrderBy(p => c.L(p.Video.Title))
            : purchases.OrderByDescending(p => p.Purchase.PurchaseDate);
        return Paged(c, ordered, p => new { video = Wire(c, p.Video) });
    }

    private static EventSession EventSessionOf(HttpContext h, VodState s)
    {
        var header = h.Request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && s.EventSessions.TryGetValue(header[7..].Trim(), out var session)
            && session.Expires > DateTime.UtcNow ? session : null;
    }

    /// <summary>
    /// POST /events: a JSON array of Activity, Impression, Playback and PlaybackProgress events. All are checked
    /// first (known kind, the session's activity id, video sessions of the same user); then they are counted per
    /// kind, impressions raise the trending score and playback progress updates continue watching.
    /// </summary>
    private static async Task<IResult> EventsAsync(HttpContext h, VodState s)
    {
        JsonArray events;
        try
        {
            events = await JsonNode.ParseAsync(h.Request.Body) as JsonArray;
        }
        catch (JsonException)
        {
            events = null;
        }

        await s.Gate.WaitAsync();
        try
        {
            var session = EventSessionOf(h, s);
            if (session == null)
            {
                return Results.Unauthorized();
            }

            var checkedEvents = new List<(string Kind, VideoSession Video, double Progress)>();
            foreach (var e in events ?? throw new Fail(400))
            {
                var kind = (string)e?["kind"];
                var video = kind is "Impression" or "Playback" or "PlaybackProgress"
                    ? s.VideoSessions.GetValueOrDefault((string)e["videoSessionId"] ?? "") is { } v && v.User == session.User ? v : throw new Fail(400)
                    : null;
                var progress = kind == "PlaybackProgress" ? (double?)e["playbackProgress"] ?? -1 : 0;
                if ((kind == "Activity" && (string)e["activitySessionId"] != session.ActivitySessionId) || kind is null or not ("Activity" or "Impression" or "Playback" or "PlaybackProgress")
                    || progress is < 0 or > 1)
                {
                    throw new Fail(400);
                }

                checkedEvents.Add((kind, video, progress));
            }

            foreach (var (kind, video, progress) in checkedEvents)
            {
                session.User.EventCounts[kind] = session.User.EventCounts.GetValueOrDefault(kind) + 1;
                if (kind == "Impression")
                {
                    s.Impressions[video.Video.Id] = s.Impressions.GetValueOrDefault(video.Video.Id) + 1;
                }
                else if (kind == "PlaybackProgress")
                {
                    session.User.Progress[video.Video.Id] = new Progress { Value = progress, Updated = DateTime.UtcNow };
                }
            }

            return Results.Ok();
        }
        catch (Exception e) when (e is Fail or InvalidOperationException or FormatException)
        {
            return Results.BadRequest();
        }
        finally
        {
            s.Gate.Release();
        }
    }
}

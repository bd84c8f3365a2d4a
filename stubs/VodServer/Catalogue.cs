// Part of the stand-in for the VOD backend: the catalogue as the wire models show it (per tenant, user and
// language), search with filters, order, pages and facets, suggestions and the episode order of series.
namespace VodServer;

public static class Catalogue
{
    public static readonly string[] Kinds = { "Movie", "Episode", "Series", "Collection", "Season", "Person" };
    public static readonly string[] Properties = { "Score", "ImpressionScore", "Title", "Date", "ActiveSinceDateTime", "Random" };
    public static readonly string[] FacetKinds =
    {
        "Kind", "Category", "Genre", "AudioLanguage", "AudioDescriptionLanguage", "SubtitleLanguage", "ClosedCaptionLanguage",
        "AgeRecommendation", "ProductionCountry", "Date", "AgeRating",
    };
    public static readonly string[] ParticipantKinds =
    {
        "Actor", "Director", "Producer", "Writer", "Editor", "Camera", "Composer", "Voice", "Misc", "Protagonist", "TemplateAuthor",
        "Commentator", "SoundDesigner",
    };

    /// <summary>A progress at or above this counts as watched to the end.</summary>
    public const double Finished = 0.95;

    /// <summary>A JSON object without the entries whose value is null.</summary>
    public static Dictionary<string, object> Obj(params (string Key, object Value)[] pairs)
    {
        var result = new Dictionary<string, object>();
        foreach (var (key, value) in pairs.Where(p => p.Value != null))
        {
            result[key] = value;
        }

        return result;
    }

    /// <summary>A polymorphic wrapper such as {"kind":"Movie","movie":{...}}.</summary>
    public static Dictionary<string, object> Wrap(Ctx c, Item item, string kind = null, string property = null) =>
        new() { ["kind"] = kind ?? item.Kind, [property ?? char.ToLowerInvariant(item.Kind[0]) + item.Kind[1..]] = Wire(c, item) };

    #region Availability and derived facts

    public static bool Available(Ctx c, Item item) => item.Kind switch
    {
        "Movie" => c.Tenant.Content.Contains("Movies") && Offered(c, item),
        "Series" => c.Tenant.Content.Contains("Series") && Offered(c, item),
        "Season" or "Episode" => Available(c, item.SeriesItem),
        "Collection" => Offered(c, item),
        "Person" => Roles(c, item).Any(),
        _ => false,
    };

    private static bool Offered(Ctx c, Item item) => item.Tenants == null || item.Tenants.Contains(c.Tenant.Id);

    /// <summary>The available movies and series a person takes part in, with the kind of part (episodes count for their series).</summary>
    public static IEnumerable<(Item Item, string Kind)> Roles(Ctx c, Item person) =>
        c.Seed.Movies.Concat(c.Seed.Series.SelectMany(s => s.AllEpisodes))
            .Where(v => Available(c, v))
            .SelectMany(v => (v.Participants ?? new()).Where(p => p.Person == person.Id).Select(p => (v.Kind == "Episode" ? v.SeriesItem : v, p.Kind)))
            .Distinct();

    private static AgeRatingSeed Rating(Ctx c, Item item) => c.Seed.AgeRatings.FirstOrDefault(r => r.Id == item.AgeRating);

    public static int? MinimumAge(Ctx c, Item item) => item.Kind switch
    {
        "Movie" or "Season" => Rating(c, item)?.MinimumAge,
        "Episode" => MinimumAge(c, item.Parent),
        "Series" => item.Seasons.Max(s => MinimumAge(c, s)),
        _ => null,
    };

    public static int? AgeRecommendation(Item item) => item.Kind switch
    {
        "Movie" or "Season" => item.AgeRecommendation,
        "Episode" => item.Parent.AgeRecommendation,
        "Series" => item.Seasons.Max(s => s.AgeRecommendation),
        _ => null,
    };

    private static DateTime? Date(Item item) => item.Kind switch
    {
        "Movie" or "Season" => item.ReleaseDate,
        "Episode" => item.Parent.ReleaseDate,
        "Series" => item.Seasons.Min(s => s.ReleaseDate),
        _ => null,
    };

    /// <summary>A list of the item itself (movies, series) or of its series (seasons, episodes).</summary>
    private static List<string> Own(Item item, Func<Item, List<string>> list) =>
        (item.Kind is "Movie" or "Series" ? list(item) : item.SeriesItem != null ? list(item.SeriesItem) : null) ?? new();

    /// <summary>A list of the video itself (movies, episodes) or the union over the episodes (seasons, series).</summary>
    private static List<string> OfVideos(Item item, Func<Item, List<string>> list) =>
        (item.Kind == "Movie" ? list(item) ?? new() : item.AllEpisodes.SelectMany(e => list(e) ?? new())).Distinct().ToList();

    public static int ImpressionScore(Ctx c, Item item) =>
        item.Impressions + c.S.Impressions.GetValueOrDefault(item.Id) + item.AllEpisodes.Where(e => e != item).Sum(e => c.S.Impressions.GetValueOrDefault(e.Id));

    /// <summary>The PIN rule: a user with a PIN needs it for items rated (or recommended) at or above the PIN's starting age.</summary>
    public static bool IsPinRequired(Ctx c, Item item) =>
        c.User.Pin != null && (MinimumAge(c, item) ?? AgeRecommendation(item) ?? 0) >= (c.User.PinStartingAge ?? 0);

    #endregion

    #region Wire models

    public static Dictionary<string, object> Wire(Ctx c, Item item) => item.Kind switch
    {
        "Movie" => Movie(c, item),
        "Episode" => Episode(c, item),
        "Season" => Season(c, item),
        "Series" => Series(c, item),
        "Collection" => Collection(c, item),
        _ => Person(c, item),
    };

    private static object Named(Ctx c, IEnumerable<string> ids, List<NamedSeed> all) =>
        (ids ?? new List<string>()).Select(id => all.FirstOrDefault(n => n.Id == id)).Where(n => n != null).Select(n => new { id = n.Id, name = c.L(n.Name) }).ToList();

    public static object Languages(Ctx c, IEnumerable<string> ids) =>
        (ids ?? new List<string>()).Where(c.Seed.Languages.ContainsKey).Select(id => new { id, name = c.L(c.Seed.Languages[id]) }).ToList();

    public static object Countries(Ctx c, IEnumerable<string> ids) =>
        (ids ?? new List<string>()).Where(c.Seed.Countries.ContainsKey).Select(id => new { id, name = c.L(c.Seed.Countries[id]) }).ToList();

    public static object Genres(Ctx c, IEnumerable<string> ids) =>
        (ids ?? new List<string>()).Select(id => c.Seed.Genres.FirstOrDefault(g => g.Id == id)).Where(g => g != null)
            .Select(g => new { id = g.Id, name = c.L(g.Name), logoUri = c.Base + "/images/genre-" + g.Id + ".svg" }).ToList();

    private static object AgeRatings(Ctx c, Item item) =>
        Rating(c, item) is { } r ? new[] { new { id = r.Id, name = r.Name, minimumAge = r.MinimumAge, contentWarnings = item.ContentWarnings ?? new() } } : Array.Empty<object>();

    private static bool? IsOnWatchlist(Ctx c, Item item) => c.Tenant.Has("Watchlist") ? c.User.Watchlist.Any(w => w.Id == item.Id) : null;

    /// <summary>Artworks of every kind; the server answers each image URI with a small generated JPEG.</summary>
    public static object Artworks(Ctx c, string id)
    {
        string U(string kind, string size) => $"{c.Base}/images/{id}-{kind}-{size}.jpg";
        object Sized(string kind) => new { kind, thumbnail = U(kind, "s"), resolution1x = U(kind, "1x"), resolution2x = U(kind, "2x"), resolution4x = U(kind, "4x"), focalPoint = new { x = 0.5, y = 0.4 } };
        object Wide(string kind) => new { kind, resolution720 = U(kind, "720"), resolution1080 = U(kind, "1080"), resolution2160 = U(kind, "2160"), credits = "Stand-in artwork" };
        return new[] { Sized("Thumbnail"), Sized("CoverPortrait"), Sized("CoverLandscape"), Wide("Teaser"), Wide("Background") };
    }

    /// <summary>The kind of video state for the signed-in user: upcoming, inactive, to be rented, rented or active.</summary>
    public static string StateKind(Ctx c, Item video) =>
        video.ActiveFrom > DateTime.UtcNow ? "Upcoming"
        : video.ActiveUntil < DateTime.UtcNow ? "Inactive"
        : c.User.ActiveRental(video.Id) != null ? "ActiveRental"
        : video.RequiresRental && !c.User.Purchases.Any(p => p.Video == video.Id) ? "Available"
        : "Active";

    private static object VideoState(Ctx c, Item video) => StateKind(c, video) switch
    {
        "Upcoming" => new { kind = "Upcoming", activeFromDateTime = video.ActiveFrom.Value },
        "ActiveRental" => new { kind = "ActiveRental", rentalExpirationDateTime = c.User.ActiveRental(video.Id).Expiration, isPinRequired = IsPinRequired(c, video) },
        "Active" => new { kind = "Active", isPinRequired = IsPinRequired(c, video) },
        var kind => (object)new { kind },
    };

    private static object TrailerState(Ctx c, Item item) =>
        item.Trailer ? new { kind = "Active", isPinRequired = IsPinRequired(c, item) } : new { kind = "Unavailable" };

    private static object BonusVideos(Ctx c, Item item) =>
        (item.BonusVideos ?? new()).Select(b => new
        {
            id = b.Id,
            title = c.L(b.Title),
            artworkUris = Artworks(c, b.Id),
            state = new { kind = "Active", isPinRequired = IsPinRequired(c, item) },
        }).ToList();

    /// <summary>The object with the given entries added, leaving out those whose value is null.</summary>
    private static Dictionary<string, object> With(Dictionary<string, object> result, params (string Key, object Value)[] pairs)
    {
        foreach (var pair in Obj(pairs))
        {
            result[pair.Key] = pair.Value;
        }

        return result;
    }

    private static Dictionary<string, object> Video(Ctx c, Item v) => Obj(
        ("kind", v.Kind),
        ("id", v.Id),
        ("uriId", v.UriId),
        ("runtime", v.Runtime ?? 0),
        ("aspectRatio", new { x = 16, y = 9 }),
        ("resolution", v.Resolution ?? "HighDefinition"),
        ("colorTechnology", v.ColorTechnology ?? "Color"),
        ("audioLanguages", Languages(c, v.AudioLanguages)),
        ("subtitleLanguages", Languages(c, v.SubtitleLanguages)),
        ("audioDescriptionLanguages", Languages(c, v.AudioDescriptionLanguages)),
        ("closedCaptionLanguages", Languages(c, v.ClosedCaptionLanguages)),
        ("participants", (v.Participants ?? new()).Select(p => Obj(("person", Person(c, c.Seed.Find(p.Person, "Person"))), ("kind", p.Kind), ("description", c.L(p.Description)))).ToList()),
        ("artworkUris", Artworks(c, v.Id)),
        ("state", VideoState(c, v)),
        ("playbackProgress", c.User.Progress.GetValueOrDefault(v.Id)?.Value));

    private static Dictionary<string, object> Movie(Ctx c, Item m) => With(
        Video(c, m),
        ("title", c.L(m.Title)),
        ("originalTitle", m.OriginalTitle),
        ("synopsis", c.L(m.Synopsis)),
        ("teaser", c.L(m.Teaser)),
        ("releaseDate", m.ReleaseDate),
        ("ageRatings", AgeRatings(c, m)),
        ("ageRecommendation", m.AgeRecommendation),
        ("trailerState", TrailerState(c, m)),
        ("bonusVideos", BonusVideos(c, m)),
        ("imdbUrl", m.ImdbUrl),
        ("tmdbUrl", m.TmdbUrl),
        ("filmportalUrl", m.FilmportalUrl),
        ("furtherTitles", m.FurtherTitles),
        ("awards", m.Awards),
        ("furtherLinks", m.FurtherLinks?.Select(l => new { title = c.L(l.Title), url = l.Url }).ToList()),
        ("ratings", m.Ratings),
        ("originalLanguages", Languages(c, m.OriginalLanguages)),
        ("genres", Genres(c, m.Genres)),
        ("categories", Named(c, m.Categories, c.Seed.Categories)),
        ("productionCountries", Countries(c, m.ProductionCountries)),
        ("isOnWatchlist", IsOnWatchlist(c, m)));

    private static Dictionary<string, object> Episode(Ctx c, Item e) => With(
        Video(c, e),
        ("title", c.L(e.Title)),
        ("synopsis", c.L(e.Synopsis)),
        ("episodeNumber", e.Number ?? 0),
        ("imdbUrl", e.ImdbUrl),
        ("season", Season(c, e.Parent)),
        ("productionCountries", Countries(c, e.ProductionCountries)));

    private static Dictionary<string, object> Season(Ctx c, Item s) => Obj(
        ("id", s.Id),
        ("title", c.L(s.Title)),
        ("synopsis", c.L(s.Synopsis)),
        ("seasonNumber", s.Number ?? 0),
        ("releaseDate", s.ReleaseDate),
        ("ageRatings", AgeRatings(c, s)),
        ("ageRecommendation", s.AgeRecommendation),
        ("trailerState", TrailerState(c, s)),
        ("bonusVideos", BonusVideos(c, s)),
        ("series", Series(c, s.Parent)),
        ("artworkUris", Artworks(c, s.Id)));

    private static Dictionary<string, object> Series(Ctx c, Item s) => Obj(
        ("id", s.Id),
        ("originalTitle", s.OriginalTitle),
        ("title", c.L(s.Title)),
        ("synopsis", c.L(s.Synopsis)),
        ("teaser", c.L(s.Teaser)),
        ("imdbUrl", s.ImdbUrl),
        ("tmdbUrl", s.TmdbUrl),
        ("furtherTitles", s.FurtherTitles),
        ("furtherLinks", s.FurtherLinks?.Select(l => new { title = c.L(l.Title), url = l.Url }).ToList()),
        ("originalLanguages", Languages(c, s.OriginalLanguages)),
        ("artworkUris", Artworks(c, s.Id)),
        ("genres", Genres(c, s.Genres)),
        ("categories", Named(c, s.Categories, c.Seed.Categories)),
        ("awards", s.Awards),
        ("isOnWatchlist", IsOnWatchlist(c, s)));

    private static Dictionary<string, object> Collection(Ctx c, Item k) => Obj(
        ("id", k.Id),
        ("uriId", k.UriId),
        ("title", c.L(k.Title)),
        ("darkTitleLogoUri", k.TitleLogo ? c.Base + "/images/" + k.Id + "-title-dark.svg" : null),
        ("lightTitleLogoUri", k.TitleLogo ? c.Base + "/images/" + k.Id + "-title-light.svg" : null),
        ("teaser", c.L(k.Teaser)),
        ("synopsis", c.L(k.Synopsis)),
        ("partnersTitle", c.L(k.PartnersTitle)),
        ("partnerLogoUris", Enumerable.Range(1, k.Partners ?? 0).Select(n => c.Base + "/images/" + k.Id + "-partner-" + n + ".svg").ToList()),
        ("artworkUris", Artworks(c, k.Id)),
        ("isOnWatchlist", IsOnWatchlist(c, k)));

    private static Dictionary<string, object> Person(Ctx c, Item p)
    {
        var roles = Roles(c, p).Select(r => r.Kind).ToHashSet();
        return Obj(
            ("id", p.Id),
            ("firstName", p.FirstName),
            ("lastName", p.LastName),
            ("gender", p.Gender),
            ("birthdate", p.Birthdate),
            ("birthplace", p.Birthplace),
            ("dayOfDeath", p.DayOfDeath),
            ("placeOfDeath", p.PlaceOfDeath),
            ("biography", c.L(p.Biography)),
            ("imdbUrl", p.ImdbUrl),
            ("tmdbUrl", p.TmdbUrl),
            ("filmportalUrl", p.FilmportalUrl),
            ("participantKinds", ParticipantKinds.Where(roles.Contains).ToList()));
    }

    #endregion

    #region Search

    private sealed record Facts(
        Item Item, string Title, string Text, int? MinimumAge, int? AgeRecommendation, DateTime? Date, DateTime ActiveSince,
        List<string> Genres, List<string> Categories, List<string> Audio, List<string> AudioDescription, List<string> Subtitles,
        List<string> ClosedCaptions, List<string> Countries, int Impressions);

    private static string PersonName(Item p) => (p.FirstName + " " + p.LastName).Trim();

    private static string Title(Ctx c, Item item) => (item.Kind == "Person" ? PersonName(item) : c.L(item.Title)) ?? "";

    private static Facts Describe(Ctx c, Item i)
    {
        var texts = new[] { Title(c, i), i.OriginalTitle }.Concat(i.FurtherTitles ?? new()).Concat(i.Kind == "Season" ? new[] { c.L(i.Parent.Title) } : Array.Empty<string>());
        return new Facts(
            i, Title(c, i), string.Join(" ", texts.Where(t => t != null)).ToLowerInvariant(), MinimumAge(c, i), AgeRecommendation(i), Date(i),
            i.ActiveSince ?? Date(i) ?? DateTime.MinValue, Own(i, x => x.Genres), Own(i, x => x.Categories), OfVideos(i, x => x.AudioLanguages),
            OfVideos(i, x => x.AudioDescriptionLanguages), OfVideos(i, x => x.SubtitleLanguages), OfVideos(i, x => x.ClosedCaptionLanguages),
            OfVideos(i, x => x.ProductionCountries), ImpressionScore(c, i));
    }

    private static string[] Words(string text) =>
        (text ?? "").ToLowerInvariant().Split(new[] { ' ', ',', '.', '-', ':', '!', '?' }, StringSplitOptions.RemoveEmptyEntries);

    /// <summary>How many of the search terms occur in the item's titles (words starting with a term count twice).</summary>
    private static int Score(Facts f, string[] terms)
    {
        var words = Words(f.Text);
        return terms.Sum(t => words.Any(w => w.StartsWith(t)) ? 2 : f.Text.Contains(t) ? 1 : 0);
    }

    /// <summary>GET T/search: filters the tenant's catalogue by the query, orders it, returns one page and the asked facets.</summary>
    public static object Search(Ctx c)
    {
        var kinds = c.Qs("kinds");
        var facets = c.Qs("facets");
        if (kinds.Except(Kinds).Any() || facets.Except(FacetKinds).Any())
        {
            throw new Fail(400);
        }

        var orderBy = c.Enum("orderBy", Properties);
        var direction = c.Enum("sortDirection", "Ascending", "Descending");
        var all = c.Enum("mode", "Any", "All") != "Any";
        var terms = Words(c.Q("search"));
        var (minimumRecommendation, maximumRecommendation) = (c.Int("minimumAgeRecommendation"), c.Int("maximumAgeRecommendation"));
        var (minimumRating, maximumRating) = (c.Int("minimumAgeRating"), c.Int("maximumAgeRating"));
        var (startYear, endYear) = (c.Int("startYear"), c.Int("endYear"));
        var categories = c.Qs("categoryIds");
        var genres = c.Qs("genreIds");
        var collection = c.Q("collectionId") == null ? null : c.Seed.Find(c.Q("collectionId"), "Collection");

        bool Has(List<string> values, string wanted) => wanted == null || values.Contains(wanted);

        var matches = c.Seed.Items.Values.Distinct()
            .Where(i => (kinds.Count == 0 || kinds.Contains(i.Kind)) && Available(c, i))
            .Select(i => Describe(c, i))
            .Where(f => categories.Count == 0 || f.Categories.Intersect(categories).Any())
            .Where(f => genres.Count == 0 || f.Genres.Intersect(genres).Any())
            .Where(f => c.Q("collectionId") == null || (collection != null && collection.Items.Contains(f.Item.Id)))
            .Where(f => c.Q("channelId") == null)
            .Where(f => minimumRecommendation == null || f.AgeRecommendation >= minimumRecommendation)
            .Where(f => maximumRecommendation == null || f.AgeRecommendation <= maximumRecommendation)
            .Where(f => minimumRating == null || f.MinimumAge >= minimumRating)
            .Where(f => maximumRating == null || f.MinimumAge <= maximumRating)
            .Where(f => (startYear == null || f.Date?.Year >= startYear) && (endYear == null || f.Date?.Year <= endYear))
            .Where(f => Has(f.Audio, c.Q("audioLanguageId")) && Has(f.AudioDescription, c.Q("audioDescriptionLanguageId")))
            .Where(f => Has(f.Subtitles, c.Q("subtitleLanguageId")) && Has(f.ClosedCaptions, c.Q("closedCaptionLanguageId")))
            .Where(f => Has(f.Countries, c.Q("productionCountryId")))
            .Select(f => (Facts: f, Score: Score(f, terms)))
            .Where(m => terms.Length == 0 || (all ? terms.All(t => Score(m.Facts, new[] { t }) > 0) : m.Score > 0))
            .ToList();

        orderBy ??= terms.Length > 0 ? "Score" : "Title";
        var descending = (direction ?? (orderBy == "Score" ? "Descending" : "Ascending")) == "Descending";
        Func<(Facts Facts, int Score), IComparable> key = orderBy switch
        {
            "Score" => m => m.Score,
            "ImpressionScore" => m => m.Facts.Impressions,
            "Date" => m => m.Facts.Date ?? DateTime.MinValue,
            "ActiveSinceDateTime" => m => m.Facts.ActiveSince,
            "Random" => m => (m.Facts.Item.Id + DateTime.UtcNow.DayOfYear).GetHashCode(),
            _ => m => m.Facts.Title,
        };
        var ordered = (descending ? matches.OrderByDescending(key) : matches.OrderBy(key)).ThenBy(m => m.Facts.Title).ThenBy(m => m.Facts.Item.Id).ToList();

        var result = new Dictionary<string, object>
        {
            ["results"] = ordered.Skip(c.Int("skip") ?? 0).Take(c.Int("take") ?? 24).Select(m => Wrap(c, m.Facts.Item)).ToList(),
        };
        if (c.Bool("totalCount"))
        {
            result["totalCount"] = ordered.Count;
        }

        if (facets.Count > 0)
        {
            result["facets"] = Facets(c, ordered.Select(m => m.Facts).ToList(), facets);
        }

        return result;
    }

    /// <summary>The values the matching items have for each asked facet, with the number of items per value.</summary>
    private static Dictionary<string, object> Facets(Ctx c, List<Facts> matches, List<string> wanted)
    {
        object Counted(Func<Facts, List<string>> values, Func<string, string> name, Func<string, bool> known) =>
            matches.SelectMany(values).Where(known).GroupBy(v => v).OrderBy(g => name(g.Key))
                .Select(g => new { id = g.Key, name = name(g.Key), count = g.Count() }).ToList();
        object Language(Func<Facts, List<string>> values) => Counted(values, id => c.L(c.Seed.Languages[id]), c.Seed.Languages.ContainsKey);

        var ages = matches.Where(f => f.MinimumAge != null).Select(f => f.MinimumAge.Value).ToList();
        var facets = new Dictionary<string, object>();
        foreach (var facet in wanted)
        {
            switch (facet)
            {
                case "Kind":
                    facets["kinds"] = Kinds.Where(k => matches.Any(f => f.Item.Kind == k)).ToList();
                    break;
                case "Category":
                    facets["categories"] = Counted(f => f.Categories, id => c.L(c.Seed.Categories.First(x => x.Id == id).Name), id => c.Seed.Categories.Any(x => x.Id == id));
                    break;
                case "Genre":
                    facets["genres"] = Counted(f => f.Genres, id => c.L(c.Seed.Genres.First(x => x.Id == id).Name), id => c.Seed.Genres.Any(x => x.Id == id));
                    break;
                case "AudioLanguage":
                    facets["audioLanguages"] = Language(f => f.Audio);
                    break;
                case "AudioDescriptionLanguage":
                    facets["audioDescriptionLanguages"] = Language(f => f.AudioDescription);
                    break;
                case "SubtitleLanguage":
                    facets["subtitleLanguages"] = Language(f => f.Subtitles);
                    break;
                case "ClosedCaptionLanguage":
                    facets["closedCaptionLanguages"] = Language(f => f.ClosedCaptions);
                    break;
                case "ProductionCountry":
                    facets["productionCountries"] = Counted(f => f.Countries, id => c.L(c.Seed.Countries[id]), c.Seed.Countries.ContainsKey);
                    break;
                case "AgeRecommendation":
                    facets["ageRecommendations"] = c.Seed.AgeRecommendationRanges
                        .Select(r => new { minimum = r[0], maximum = r[1], count = matches.Count(f => f.AgeRecommendation >= r[0] && f.AgeRecommendation <= r[1]) })
                        .Where(r => r.count > 0).ToList();
                    break;
                case "Date":
                    facets["dates"] = matches.Where(f => f.Date != null).GroupBy(f => f.Date.Value.Year / 10 * 10).OrderBy(g => g.Key)
                        .Select(g => new { startYear = g.Key, endYear = g.Key + 9, count = g.Count() }).ToList();
                    break;
                case "AgeRating" when ages.Count > 0:
                    facets["ageRating"] = new { minimum = ages.Min(), maximum = ages.Max() };
                    break;
            }
        }

        return facets;
    }

    /// <summary>GET T/search/suggest: titles (and person names) of the asked kinds with a word starting with the text.</summary>
    public static object Suggest(Ctx c)
    {
        var text = c.Q("search")?.Trim().ToLowerInvariant();
        var kinds = c.Qs("kinds");
        if (text == null || kinds.Except(Kinds).Any())
        {
            throw new Fail(400);
        }

        return c.Seed.Items.Values.Distinct()
            .Where(i => (kinds.Count == 0 || kinds.Contains(i.Kind)) && Available(c, i))
            .Select(i => Title(c, i))
            .Where(t => t != null && (t.ToLowerInvariant().StartsWith(text) || Words(t).Any(w => w.StartsWith(text))))
            .Distinct()
            .OrderBy(t => t.ToLowerInvariant().StartsWith(text) ? 0 : 1).ThenBy(t => t)
            .Take(c.Int("take") ?? 10)
            .ToList();
    }

    /// <summary>Movies, series and collections that share genres with the given items, most shared genres first.</summary>
    public static object Suggestions(Ctx c, IEnumerable<Item> basis, IEnumerable<Item> exclude)
    {
        // A collection has the genres of its items, and of the items of the collections in it.
        IEnumerable<string> Genres(Item i, int depth = 0) => i.Kind != "Collection" ? Own(i, x => x.Genres)
            : depth > 1 ? Enumerable.Empty<string>() : i.Items.Select(id => c.Seed.Items.GetValueOrDefault(id)).Where(x => x != null).SelectMany(x => Genres(x, depth + 1));
        var genres = basis.SelectMany(i => Genres(i)).ToHashSet();
        var excluded = exclude.Select(i => i.Id).ToHashSet();
        int Shared(Item i) => Genres(i).Distinct().Count(genres.Contains);

        return c.Seed.Movies.Concat(c.Seed.Series).Concat(c.Seed.Collections)
            .Where(i => !excluded.Contains(i.Id) && Available(c, i) && Shared(i) > 0)
            .OrderByDescending(Shared).ThenByDescending(i => ImpressionScore(c, i)).ThenBy(i => i.Id)
            .Take(c.Int("take") ?? 6)
            .Select(i => Wrap(c, i))
            .ToList();
    }

    #endregion

    #region Episodes

    public static bool IsFinished(Ctx c, Item episode) => c.User.Progress.GetValueOrDefault(episode.Id)?.Value >= Finished;

    /// <summary>The episode that follows in the series: the next number, or the first of the next season.</summary>
    public static Item Next(Item episode)
    {
        var episodes = episode.SeriesItem.AllEpisodes.ToList();
        var index = episodes.IndexOf(episode);
        return index + 1 < episodes.Count ? episodes[index + 1] : null;
    }

    /// <summary>
    /// Where the user goes on in a series: the episode last started and not finished, else the one after the
    /// episode last finished; null when the user has not started the series or has finished its last episode.
    /// </summary>
    public static Item Resume(Ctx c, Item series)
    {
        var watched = series.AllEpisodes.Where(e => c.User.Progress.ContainsKey(e.Id)).OrderByDescending(e => c.User.Progress[e.Id].Updated).ToList();
        var started = watched.FirstOrDefault(e => !IsFinished(c, e));
        return started ?? (watched.Count == 0 ? null : Next(watched[0]));
    }

    #endregion
}

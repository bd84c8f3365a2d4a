// Part of the stand-in for the VOD backend: the in-memory catalogue and users, loaded from seed.json.
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace VodServer;

/// <summary>A text in several languages ("en", "de", ...); a plain JSON string counts for every language.</summary>
[JsonConverter(typeof(TextConverter))]
public sealed class Text : Dictionary<string, string>
{
}

public sealed class TextConverter : JsonConverter<Text>
{
    public override Text Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.String)
        {
            return new Text { [""] = reader.GetString() };
        }

        var text = new Text();
        foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, string>>(ref reader, options))
        {
            text[pair.Key] = pair.Value;
        }

        return text;
    }

    public override void Write(Utf8JsonWriter writer, Text value, JsonSerializerOptions options) =>
        JsonSerializer.Serialize(writer, (Dictionary<string, string>)value, options);
}

public sealed class Seed
{
    public TenantGroupSeed TenantGroup;
    public List<TenantSeed> Tenants;
    public Dictionary<string, Text> Languages, Countries;
    public List<string> CorrespondenceLanguages;
    public List<AgeRatingSeed> AgeRatings;
    public List<NamedSeed> Genres, Categories;
    public List<int[]> AgeRecommendationRanges;
    public List<Item> Persons, Movies, Series, Collections;
    public List<JsonObject> Pages;

    /// <summary>Every item (movies, series, seasons, episodes, collections, persons) by id and by URI id.</summary>
    [JsonIgnore] public Dictionary<string, Item> Items = new();

    public static Seed Load(string path)
    {
        var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
        });
        seed.Index();
        return seed;
    }

    private void Index()
    {
        void Add(Item item, string kind, Item parent)
        {
            item.Kind = kind;
            item.Parent = parent;
            Items[item.Id] = item;
            if (item.UriId != null)
            {
                Items[item.UriId] = item;
            }
        }

        Persons.ForEach(p => Add(p, "Person", null));
        Movies.ForEach(m => Add(m, "Movie", null));
        Collections.ForEach(c => Add(c, "Collection", null));
        foreach (var series in Series)
        {
            Add(series, "Series", null);
            foreach (var season in series.Seasons)
            {
                Add(season, "Season", series);
                season.Episodes.ForEach(e => Add(e, "Episode", season));
            }
        }

        foreach (var user in Tenants.SelectMany(t => t.Users))
        {
            user.Load();
        }
    }

    public Item Find(string idOrUriId, string kind) =>
        idOrUriId != null && Items.TryGetValue(idOrUriId, out var item) && item.Kind == kind ? item : null;
}

public sealed class TenantGroupSeed
{
    public string Id, HighlightColor;
    public Text DisplayName, SignInInformation;
}

public sealed class TenantSeed
{
    public string Id, Domain, ParentDomain, LandingPageId, HighlightColor, LogoExtensionColor;
    public Text DisplayName, SecondaryDisplayName, DisplayCategory, AgeRecommendationProvider;
    public List<string> Features, Content;
    public SignInSeed SignIn;
    public ContactSeed Contact;
    public JsonNode Navigation, FrequentlyAskedQuestions, AboutUs, Cooperations, PrivacyPolicy, TermsOfUse, Imprint, Newsletters;
    public List<User> Users;
    public bool DeviceAuthorization = true;
    public int MaximumPinStartingAge = 18;

    [JsonIgnore] public List<object> ContactMessages = new();
    [JsonIgnore] public Dictionary<string, HashSet<string>> NewsletterSubscribers = new();

    public bool Has(string feature) => Features.Contains(feature);
}

public sealed class SignInSeed
{
    public LocalSignInSeed Local;
    public List<ProviderSeed> Delegated, External;
}

public sealed class LocalSignInSeed
{
    public Text DisplayName, Information;
    public string UserNameKind;
}

public sealed class ProviderSeed
{
    public string Provider, UserNameKind, PasswordKind;
    public Text DisplayName, Information;

    /// <summary>The user already signed in at this provider; the browser-based sign-in signs this user in.</summary>
    public string SessionUser;
}

public sealed class ContactSeed
{
    public Text Information;
    public bool ToTenantGroup;
}

public sealed class AgeRatingSeed
{
    public string Id, Name;
    public int MinimumAge;
}

public sealed class NamedSeed
{
    public string Id;
    public Text Name;
}

public sealed class ParticipantSeed
{
    public string Person, Kind;
    public Text Description;
}

public sealed class LinkSeed
{
    public Text Title;
    public string Url;
}

public sealed class BonusSeed
{
    public string Id;
    public Text Title;
}

/// <summary>
/// One class for every kind of catalogue item (Movie, Series, Season, Episode, Collection, Person); each kind
/// uses the fields that its wire model has. Seasons and episodes are nested in their series and season.
/// </summary>
public sealed class Item
{
    [JsonIgnore] public string Kind;
    [JsonIgnore] public Item Parent;

    public string Id, UriId, OriginalTitle, AgeRating, Resolution, ColorTechnology, ImdbUrl, TmdbUrl, FilmportalUrl;
    public Text Title, Synopsis, Teaser, PartnersTitle;
    public List<string> Tenants, Genres, Categories, ProductionCountries, OriginalLanguages, AudioLanguages, SubtitleLanguages,
        AudioDescriptionLanguages, ClosedCaptionLanguages, ContentWarnings, Awards, FurtherTitles, Ratings, Items;
    public List<ParticipantSeed> Participants;
    public List<LinkSeed> FurtherLinks;
    public List<BonusSeed> BonusVideos;
    public List<Item> Seasons, Episodes;
    public int? AgeRecommendation, Runtime, Number, Partners;
    public DateTime? ReleaseDate, ActiveSince, ActiveFrom, ActiveUntil;
    public bool Trailer, RequiresRental, TitleLogo;
    public int Impressions;

    // Persons
    public string FirstName, LastName, Gender, Birthplace, PlaceOfDeath;
    public DateTime? Birthdate, DayOfDeath;
    public Text Biography;

    public Item Season => Kind == "Episode" ? Parent : Kind == "Season" ? this : null;

    public Item SeriesItem => Kind == "Series" ? this : Season?.Parent;

    /// <summary>The episodes of a series in order (season number, then episode number).</summary>
    public IEnumerable<Item> AllEpisodes =>
        Kind == "Series" ? Seasons.OrderBy(s => s.Number).SelectMany(s => s.Episodes.OrderBy(e => e.Number))
        : Kind == "Season" ? Episodes.OrderBy(e => e.Number) : Kind == "Episode" ? new[] { this } : Enumerable.Empty<Item>();
}

public sealed class Rental
{
    public string Video;
    public double RentedDaysAgo;
    public double? StartedHoursAgo;
    public int PeriodHours = 48;

    [JsonIgnore] public DateTime RentalDate;
    [JsonIgnore] public DateTime? Started;

    public DateTime? Expiration => Started?.AddHours(PeriodHours);

    public bool IsExpired => Expiration < DateTime.UtcNow;
}

public sealed class Purchase
{
    public string Video;
    public double PurchasedDaysAgo;

    [JsonIgnore] public DateTime PurchaseDate;
}

public sealed class WatchlistEntry
{
    public string Id;
    public DateTime Added;
}

public sealed class Progress
{
    public double Value;
    public DateTime Updated;
    public bool InContinueWatching = true;
}

/// <summary>A user of one tenant, with the state the API keeps for that user.</summary>
public sealed class User
{
    public string UserName, Password, Name, Country = "DE", CorrespondenceLanguage = "en", Pin, Provider;
    public int? PinStartingAge;
    public bool Locked, TermsAccepted = true, ReauthenticationRequired;
    public bool CanChangePin = true, CanChangeUserName = true, CanChangePassword = true, IsUserNameVerified = true;
    public DateTime? BirthDate;
    public List<Rental> Rentals = new();
    public List<Purchase> Purchases = new();

    /// <summary>In the seed: the ids on the watchlist, most recently added first, and progress per video id.</summary>
    [JsonPropertyName("watchlist")] public List<string> SeedWatchlist = new();
    [JsonPropertyName("progress")] public Dictionary<string, double> SeedProgress = new();

    [JsonIgnore] public List<WatchlistEntry> Watchlist = new();
    [JsonIgnore] public Dictionary<string, Progress> Progress = new();
    [JsonIgnore] public string PublicWatchlistId;
    [JsonIgnore] public Dictionary<string, int> EventCounts = new();

    /// <summary>Set at the first sign-in; only a later sign-in counts as signing in again (which clears ReauthenticationRequired).</summary>
    [JsonIgnore] public bool HasSignedIn;

    internal void Load()
    {
        var now = DateTime.UtcNow;
        Watchlist = SeedWatchlist.Select((id, i) => new WatchlistEntry { Id = id, Added = now.AddDays(-i - 1) }).ToList();
        Progress = SeedProgress.Select((p, i) => (p, i)).ToDictionary(x => x.p.Key, x => new Progress { Value = x.p.Value, Updated = now.AddHours(-x.i - 1) });
        foreach (var rental in Rentals)
        {
            rental.RentalDate = now.AddDays(-rental.RentedDaysAgo);
            rental.Started = rental.StartedHoursAgo == null ? null : now.AddHours(-rental.StartedHoursAgo.Value);
        }

        Purchases.ForEach(p => p.PurchaseDate = now.AddDays(-p.PurchasedDaysAgo));
    }

    public Rental ActiveRental(string videoId) => Rentals.FirstOrDefault(r => r.Video == videoId && !r.IsExpired);
}

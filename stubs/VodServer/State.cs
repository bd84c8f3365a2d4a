// Part of the stand-in for the VOD backend: the server's in-memory state and the per-request context.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace VodServer;

/// <summary>Lifetimes and client credentials; bound from the "Auth" configuration section when present.</summary>
public sealed class AuthOptions
{
    public string ClientId { get; set; } = "app";
    public string ClientSecret { get; set; } = "secret";
    public string ApiResourceName { get; set; } = "tenant-api";
    public int AccessTokenLifetime { get; set; } = 3600;
    public int RefreshTokenLifetime { get; set; } = 30 * 24 * 3600;
    public int DeviceCodeLifetime { get; set; } = 600;
    public int DeviceCodeInterval { get; set; } = 5;
    public int EventSessionLifetime { get; set; } = 3600;
}

public sealed record Grant(TenantSeed Tenant, User User, DateTime Expires);

public sealed record VideoSession(TenantSeed Tenant, User User, Item Video);

public sealed record EventSession(TenantSeed Tenant, User User, string ActivitySessionId, DateTime Expires);

public sealed class DeviceCode
{
    public TenantSeed Tenant;
    public string UserCode;
    public DateTime Expires;
    public User VerifiedBy;
}

/// <summary>Everything one server instance keeps: the seed (with its users' state) and the issued tokens and sessions.</summary>
public sealed class VodState
{
    public VodState(Seed seed, AuthOptions auth)
    {
        Seed = seed;
        Auth = auth;
    }

    public Seed Seed { get; }
    public AuthOptions Auth { get; }

    /// <summary>Requests are handled one at a time, so handlers need no further locking.</summary>
    public SemaphoreSlim Gate { get; } = new(1, 1);

    public Dictionary<string, Grant> AccessTokens { get; } = new();
    public Dictionary<string, Grant> RefreshTokens { get; } = new();
    public Dictionary<string, DeviceCode> DeviceCodes { get; } = new();
    public Dictionary<string, VideoSession> VideoSessions { get; } = new();
    public Dictionary<string, EventSession> EventSessions { get; } = new();

    /// <summary>Impression events per video id; they raise the item's impression score (trending order).</summary>
    public Dictionary<string, int> Impressions { get; } = new();

    public static string NewId(int bytes = 24) =>
        Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}

/// <summary>An answer with a status code other than 200, thrown from anywhere in a handler.</summary>
public sealed class Fail : Exception
{
    public Fail(int status, object body = null)
    {
        Status = status;
        Body = body;
    }

    public int Status { get; }
    public object Body { get; }
}

/// <summary>What a tenant API handler knows about its request: tenant, signed-in user, language and query.</summary>
public sealed class Ctx
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public VodState S;
    public HttpContext Http;
    public TenantSeed Tenant;
    public User User;
    public string Lang;

    public Seed Seed => S.Seed;

    /// <summary>The scheme and host the request came in on; image and stream URIs are built on it.</summary>
    public string Base => Http.Request.Scheme + "://" + Http.Request.Host;

    public string L(Text text)
    {
        if (text == null)
        {
            return null;
        }

        return text.TryGetValue(Lang, out var value) || text.TryGetValue("en", out value) || text.TryGetValue("", out value) ? value : text.Values.First();
    }

    public string R(string name) => Http.Request.RouteValues[name] as string;

    /// <summary>The last value of a query parameter (a filter's own value follows its base query's).</summary>
    public string Q(string name)
    {
        var values = Http.Request.Query[name];
        return values.Count == 0 || string.IsNullOrEmpty(values[^1]) ? null : values[^1];
    }

    /// <summary>All values of a repeated query parameter; comma-separated lists count as repeats.</summary>
    public List<string> Qs(string name) =>
        Http.Request.Query[name].SelectMany(v => v.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)).Distinct().ToList();

    public int? Int(string name) =>
        Q(name) == null ? null : int.TryParse(Q(name), out var value) && value >= 0 ? value : throw new Fail(400);

    public bool Bool(string name) =>
        Q(name) == null ? false : bool.TryParse(Q(name), out var value) ? value : throw new Fail(400);

    /// <summary>A query value that must be one of the given names (an enum of the wire model).</summary>
    public string Enum(string name, params string[] allowed) =>
        Q(name) == null || allowed.Contains(Q(name)) ? Q(name) : throw new Fail(400);

    public async Task<T> Body<T>()
    {
        try
        {
            return await JsonSerializer.DeserializeAsync<T>(Http.Request.Body, Json) ?? throw new Fail(400);
        }
        catch (JsonException)
        {
            throw new Fail(400);
        }
    }

    /// <summary>
    /// Seed JSON made ready to send: texts in the request's language, "/images/" and "/streams/" paths made absolute,
    /// seed-only "tenants" lists left out.
    /// </summary>
    public JsonNode Out(JsonNode node)
    {
        switch (node)
        {
            case JsonObject o when o.Count > 0 && o.All(p => p.Key.Length == 2 && p.Key != "id" && p.Key.All(char.IsLower) && p.Value is JsonValue v && v.GetValueKind() == JsonValueKind.String):
                var text = new Text();
                foreach (var pair in o)
                {
                    text[pair.Key] = pair.Value.GetValue<string>();
                }

                return JsonValue.Create(L(text));
            case JsonObject o:
                var result = new JsonObject();
                foreach (var pair in o.Where(p => p.Key != "tenants"))
                {
                    result[pair.Key] = Out(pair.Value);
                }

                return result;
            case JsonArray a:
                return new JsonArray(a.Select(Out).ToArray());
            case JsonValue v when v.GetValueKind() == JsonValueKind.String && (v.GetValue<string>().StartsWith("/images/") || v.GetValue<string>().StartsWith("/streams/")):
                return JsonValue.Create(Base + v.GetValue<string>());
            default:
                return node?.DeepClone();
        }
    }

    public bool Available(Item item) => Catalogue.Available(this, item);
}

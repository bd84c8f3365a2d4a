namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Videos
{
    /// <summary>
    /// Video resolutions a tenant reports, from standard to ultra high definition.
    /// </summary>
    enum Resolution
    {
        StandardDefinition,
        HighDefinition,
        UltraHighDefinition
    }
}

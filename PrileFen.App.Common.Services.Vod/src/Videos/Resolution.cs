namespace PrileFen.App.Common.Services.Vod.Videos
{
    /// <summary>
    /// Video resolutions the app exposes, matching the tenant Resolution enum.
    /// </summary>
    public enum Resolution
    {
        StandardDefinition,
        HighDefinition,
        UltraHighDefinition
    }
}

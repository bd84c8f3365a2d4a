namespace PrileFen.App.Common.Services.Vod.Persons
{
    /// <summary>
    /// Gender values the app exposes for a person; Male is the default.
    /// </summary>
    public enum Gender
    {
        Male,
        Female
    }
}

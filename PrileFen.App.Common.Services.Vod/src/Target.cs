namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// Targets describe a navigation target within the same tenant app.
    /// </summary>
    public abstract class Target
    {
    }
}

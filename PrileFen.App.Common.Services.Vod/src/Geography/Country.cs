/*
 * Public country with id and name; only this assembly can set them.
 */
namespace PrileFen.App.Common.Services.Vod.Geography
{
    public class Country
    {
        public string Id { get; internal set; }

        public string Name { get; internal set; }
    }
}

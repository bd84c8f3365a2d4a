/*
 * Public language with id and name; only this assembly can set them.
 */
namespace PrileFen.App.Common.Services.Vod.Geography
{
    public class Language
    {
        public string Id { get; internal set; }

        public string Name { get; internal set; }
    }
}

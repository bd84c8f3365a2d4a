/*
 * Tenant API genre; GenresService turns a null LogoUri into no logo image.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Genres
{
    class Genre
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string LogoUri { get; set; }
    }
}

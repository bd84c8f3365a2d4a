/*
 * Builds the public Genre from the tenant API genre by copying its id and name and wrapping any
 * logo URI.
 */
namespace PrileFen.App.Common.Services.Vod.Genres
{
    class GenresService
    {
        /// <summary>
        /// Gets a Genre.
        /// </summary>
        public Genre GetGenre(Models.Tenant.Genres.Genre genre) => new Genre
        {
            Id = genre.Id,
            Name = genre.Name,
            LogoImage = genre.LogoUri == null ? null : new SvgImage
            {
                Uri = genre.LogoUri,
            }
        };
    }
}

/*
 * Page part of kind Genres that lists the genres to show by their ids.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Pages
{
    using System.Collections.Generic;

    class GenresPagePart : PagePart
    {
        public override PagePartKind Kind =>
            PagePartKind.Genres;

        public IEnumerable<string> GenreIds { get; set; }
    }
}

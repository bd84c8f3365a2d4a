/*
 * Tenant page with id, title, highlight color and a sequence of page parts of mixed kinds.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Pages
{
    using System.Collections.Generic;

    class Page
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string HighlightColor { get; set; }

        public IEnumerable<PagePart> Parts { get; set; }
    }
}

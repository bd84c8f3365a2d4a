/*
 * A page part with a LazyList of genres and a provider that maps an id to a content description.
 */
using PrileFen.App.Common.Services.Vod.Genres;
using System;

namespace PrileFen.App.Common.Services.Vod.Pages
{
    public class GenresPagePart : PagePart
    {
        internal Func<string, ContentDescription> DescriptionProvider { get; set; }

        public LazyList<Genre> Genres { get; internal set; }

        public ContentDescription GetDescription(string id)
        {
            // The provider must be set before calling, because it is invoked without a null check.
            return DescriptionProvider.Invoke(id);
        }
    }
}

/*
 * Turns artwork URI models into JpegImage objects that carry pixel sizes, or into a video URI.
 * Each single-artwork overload places its resolution URIs on fixed width and height pairs and
 * copies the focal point, credits and overlay. Each params overload walks several artwork lists in
 * the order given and skips null or empty ones. In the first list that holds the wanted artwork
 * type, it picks one element at random and hands it to the matching single-artwork overload. The
 * only state shared between calls is the random field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Artworks;

namespace PrileFen.App.Common.Services.Vod.Artworks
{
    /// <summary>
    /// Defines a collection of operations according to artworks.
    /// </summary>
    public class ArtworksService
    {
        /// <summary>
        /// Maps a thumbnail artwork onto four 16:9 renditions, each twice the width and height of
        /// the one before. A null artworkUri throws NullReferenceException.
        /// </summary>
        internal JpegImage GetThumbnailImage(ThumbnailArtworkUri artworkUri)
        {
            // FocalPoint is copied into a new object, Credits is assigned as is, and a null
            // Overlay leaves OverlayImage null instead of wrapping null in an SvgImage.
            return new JpegImage
            {
                Uris = new List<ImageUri>
                {
                    new ImageUri {Uri = artworkUri.Thumbnail, Width = 320, Height = 180},
                    new ImageUri {Uri = artworkUri.Resolution1x, Width = 640, Height = 360},
                    new ImageUri {Uri = artworkUri.Resolution2x, Width = 1280, Height = 720},
                    new ImageUri {Uri = artworkUri.Resolution4x, Width = 2560, Height = 1440}
                },
                FocalPoint = artworkUri.FocalPoint == null
                    ? null
                    : new FocalPoint {X = artworkUri.FocalPoint.X, Y = artworkUri.FocalPoint.Y},
                Credits = artworkUri.Credits,
                OverlayImage = artworkUri.Overlay == null ? null : new SvgImage {Uri = artworkUri.Overlay}
            };
        }

        /// <summary>
        /// Lists are searched by priority. Called with (a, b), list b is only examined when a holds
        /// no ThumbnailArtworkUri, and null comes back when neither has one.
        /// </summary>
        internal JpegImage GetThumbnailImage(params System.Collections.Generic.IEnumerable<ArtworkUri>[] artworkUris)
        {
            // Calling with no arguments passes an empty array, which ends here with null just like
            // a null array.
            if (artworkUris == null || !artworkUris.Any())
                return null;
            
            // Null and empty lists are dropped, so OfType below never runs on a null list.
            foreach (var artworkUriList in artworkUris.Where(a => a != null && a.Any()).ToList())
            {
                // OfType matches by runtime type and skips null elements, so other artwork kinds
                // in the same list are ignored.
                var thumbnailArtworkUris = artworkUriList.OfType<ThumbnailArtworkUri>().ToList();
                // Next(Count) gives an index from 0 to Count - 1. With three thumbnails the index
                // is 0, 1 or 2, so repeated calls on the same input may return different images.
                if (thumbnailArtworkUris.Any())
                    return GetThumbnailImage(thumbnailArtworkUris[random.Next(thumbnailArtworkUris.Count)]);
            }

            // Reached when every list is null, empty or lacks the wanted type.
            return null;
        }

        /// <summary>
        /// Maps a teaser artwork onto three wide renditions taken from its 720, 1080 and 2160 URIs.
        /// Focal point, credits and overlay are handled as for thumbnails.
        /// </summary>
        internal JpegImage GetTeaserImage(TeaserArtworkUri artworkUri)
        {
            return new JpegImage
            {
                Uris = new List<ImageUri>
                {
                    new ImageUri {Uri = artworkUri.Resolution720, Width = 1280, Height = 400},
                    new ImageUri {Uri = artworkUri.Resolution1080, Width = 1920, Height = 600},
                    new ImageUri {Uri = artworkUri.Resolution2160, Width = 4096, Height = 1200},
                },
                FocalPoint = artworkUri.FocalPoint == null
                    ? null
                    : new FocalPoint {X = artworkUri.FocalPoint.X, Y = artworkUri.FocalPoint.Y},
                Credits = artworkUri.Credits,
                OverlayImage = artworkUri.Overlay == null ? null : new SvgImage {Uri = artworkUri.Overlay}
            };
        }

        /// <summary>
        /// Searches for a teaser the same way as the thumbnail overload, but falls back to a
        /// background artwork inside the same list.
        /// </summary>
        internal JpegImage GetTeaserImage(params System.Collections.Generic.IEnumerable<ArtworkUri>[] artworkUris)
        {
            if (artworkUris == null || !artworkUris.Any())
                return null;
            
            foreach (var artworkUriList in artworkUris.Where(a => a != null && a.Any()).ToList())
            {
                var teaserArtworkUris = artworkUriList.OfType<TeaserArtworkUri>().ToList();
                // Within one list, a teaser wins over a background. With lists a = [background]
                // and b = [teaser], the result is the background image from a, because a is
                // checked fully before b is reached.
                if (teaserArtworkUris.Any())
                    return GetTeaserImage(teaserArtworkUris[random.Next(teaserArtworkUris.Count)]);
                
                // The fallback returns a GetBackgroundImage result, so callers can receive the
                // 16:9 background sizes instead of the teaser strip sizes.
                var backgroundArtworkUris = artworkUriList.OfType<BackgroundArtworkUri>().ToList();
                if (backgroundArtworkUris.Any())
                    return GetBackgroundImage(backgroundArtworkUris[random.Next(backgroundArtworkUris.Count)]);
            }

            return null;
        }

        /// <summary>
        /// Portrait cover renditions use the same 7:10 sizes as GetPortraitImage, doubling from
        /// 224x320 up to 1792x2560.
        /// </summary>
        internal JpegImage GetPortraitCoverImage(CoverPortraitArtworkUri artworkUri)
        {
            return new JpegImage
            {
                Uris = new List<ImageUri>
                {
                    new ImageUri {Uri = artworkUri.Thumbnail, Width = 224, Height = 320},
                    new ImageUri {Uri = artworkUri.Resolution1x, Width = 448, Height = 640},
                    new ImageUri {Uri = artworkUri.Resolution2x, Width = 896, Height = 1280},
                    new ImageUri {Uri = artworkUri.Resolution4x, Width = 1792, Height = 2560}
                },
                FocalPoint = artworkUri.FocalPoint == null
                    ? null
                    : new FocalPoint {X = artworkUri.FocalPoint.X, Y = artworkUri.FocalPoint.Y},
                Credits = artworkUri.Credits,
                OverlayImage = artworkUri.Overlay == null ? null : new SvgImage {Uri = artworkUri.Overlay}
            };
        }

        /// <summary>
        /// Uses the same first-list-wins random search as the thumbnail overload, restricted to
        /// CoverPortraitArtworkUri.
        /// </summary>
        internal JpegImage GetPortraitCoverImage(params System.Collections.Generic.IEnumerable<ArtworkUri>[] artworkUris)
        {
            if (artworkUris == null || !artworkUris.Any())
                return null;
            
            foreach (var artworkUriList in artworkUris.Where(a => a != null && a.Any()).ToList())
            {
                var portraitCoverArtworkUris = artworkUriList.OfType<CoverPortraitArtworkUri>().ToList();
                // The random index keeps this call inside the bounds of the filtered list.
                if (portraitCoverArtworkUris.Any())
                    return GetPortraitCoverImage(
                        portraitCoverArtworkUris[random.Next(portraitCoverArtworkUris.Count)]);
            }

            return null;
        }

        /// <summary>
        /// Produces the same four 16:9 sizes as GetThumbnailImage, but from a
        /// CoverLandscapeArtworkUri.
        /// </summary>
        internal JpegImage GetLandscapeCoverImage(CoverLandscapeArtworkUri artworkUri)
        {
            return new JpegImage
            {
                Uris = new List<ImageUri>
                {
                    new ImageUri {Uri = artworkUri.Thumbnail, Width = 320, Height = 180},
                    new ImageUri {Uri = artworkUri.Resolution1x, Width = 640, Height = 360},
                    new ImageUri {Uri = artworkUri.Resolution2x, Width = 1280, Height = 720},
                    new ImageUri {Uri = artworkUri.Resolution4x, Width = 2560, Height = 1440}
                },
                FocalPoint = artworkUri.FocalPoint == null
                    ? null
                    : new FocalPoint {X = artworkUri.FocalPoint.X, Y = artworkUri.FocalPoint.Y},
                Credits = artworkUri.Credits,
                OverlayImage = artworkUri.Overlay == null ? null : new SvgImage {Uri = artworkUri.Overlay}
            };
        }

        /// <summary>
        /// Picks a random CoverLandscapeArtworkUri from the first list that contains one, or
        /// returns null.
        /// </summary>
        internal JpegImage GetLandscapeCoverImage(
            params System.Collections.Generic.IEnumerable<ArtworkUri>[] artworkUris)
        {
            if (artworkUris == null || !artworkUris.Any())
                return null;

            foreach (var artworkUriList in artworkUris.Where(a => a != null && a.Any()).ToList())
            {
                var landscapeCoverArtworkUris = artworkUriList.OfType<CoverLandscapeArtworkUri>().ToList();
                if (landscapeCoverArtworkUris.Any())
                    return GetLandscapeCoverImage(
                        landscapeCoverArtworkUris[random.Next(landscapeCoverArtworkUris.Count)]);
            }

            return null;
        }

        /// <summary>
        /// Background renditions are 1280x720, 1920x1080 and 4096x2160, taken from the 720, 1080
        /// and 2160 URIs. This overload is also the target of the teaser fallback.
        /// </summary>
        internal JpegImage GetBackgroundImage(BackgroundArtworkUri artworkUri)
        {
            return new JpegImage
            {
                Uris = new List<ImageUri>
                {
                    new ImageUri {Uri = artworkUri.Resolution720, Width = 1280, Height = 720},
                    new ImageUri {Uri = artworkUri.Resolution1080, Width = 1920, Height = 1080},
                    new ImageUri {Uri = artworkUri.Resolution2160, Width = 4096, Height = 2160}
                },
                FocalPoint = artworkUri.FocalPoint == null
                    ? null
                    : new FocalPoint {X = artworkUri.FocalPoint.X, Y = artworkUri.FocalPoint.Y},
                Credits = artworkUri.Credits,
                OverlayImage = artworkUri.Overlay == null ? null : new SvgImage {Uri = artworkUri.Overlay}
            };
        }

        /// <summary>
        /// Searches like the other params overloads, but for BackgroundArtworkUri only, with no
        /// teaser lookup first.
        /// </summary>
        internal JpegImage GetBackgroundImage(params System.Collections.Generic.IEnumerable<ArtworkUri>[] artworkUris)
        {
            if (artworkUris == null || !artworkUris.Any())
                return null;
            
            foreach (var artworkUriList in artworkUris.Where(a => a != null && a.Any()).ToList())
            {
                var backgroundArtworkUris = artworkUriList.OfType<BackgroundArtworkUri>().ToList();
                if (backgroundArtworkUris.Any())
                    return GetBackgroundImage(backgroundArtworkUris[random.Next(backgroundArtworkUris.Count)]);
            }

            return null;
        }

        /// <summary>
        /// Maps a portrait artwork onto the four portrait cover sizes, with focal point, credits
        /// and overlay handled as for thumbnails.
        /// </summary>
        internal JpegImage GetPortraitImage(PortraitArtworkUri artworkUri)
        {
            return new JpegImage
            {
                Uris = new List<ImageUri>
                {
                    new ImageUri {Uri = artworkUri.Thumbnail, Width = 224, Height = 320},
                    new ImageUri {Uri = artworkUri.Resolution1x, Width = 448, Height = 640},
                    new ImageUri {Uri = artworkUri.Resolution2x, Width = 896, Height = 1280},
                    new ImageUri {Uri = artworkUri.Resolution4x, Width = 1792, Height = 2560}
                },
                FocalPoint = artworkUri.FocalPoint == null
                    ? null
                    : new FocalPoint {X = artworkUri.FocalPoint.X, Y = artworkUri.FocalPoint.Y},
                Credits = artworkUri.Credits,
                OverlayImage = artworkUri.Overlay == null ? null : new SvgImage {Uri = artworkUri.Overlay}
            };
        }

        /// <summary>
        /// Returns the Video string of a randomly chosen VideoArtworkUri from the first list that
        /// has one, rather than an image. It returns null when no list has one.
        /// </summary>
        internal string GetVideoUri(params System.Collections.Generic.IEnumerable<ArtworkUri>[] artworkUris)
        {
            if (artworkUris == null || !artworkUris.Any())
                return null;
            
            foreach (var artworkUriList in artworkUris.Where(a => a != null && a.Any()).ToList())
            {
                var videoArtworkUris = artworkUriList.OfType<VideoArtworkUri>().ToList();
                if (videoArtworkUris.Any())
                    return videoArtworkUris[random.Next(videoArtworkUris.Count)].Video;
            }

            return null;
        }

        /// <summary>
        /// Created once per instance and used by every params overload, so choices across calls
        /// come from one pseudo-random sequence.
        /// </summary>
        private readonly Random random = new Random();
    }
}

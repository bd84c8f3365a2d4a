/*
 * Rewrites HTML for Html.FromHtml. Paragraphs become spans closed by a line break, and
 * root-relative hrefs get https and the given domain.
 */
using Android.Text;
using Java.Lang;

namespace PrileFen.App.Android.Common.Services.Vod
{
    public static class StringExtensions
    {
        public static string ToStyledHtml(this string rawHtml, string domain)
        {
            // The explicit '<br></p' forms are replaced before the general '</p', so a paragraph
            // that already ends in a break gets one break, not two. For example, '<p>a</p>'
            // becomes '<span>a<br /></span>'.
            rawHtml = rawHtml?
                .Replace("<p", "<span")
                .Replace("<br></p", "<br /></span")
                .Replace("<br/></p", "<br /></span")
                .Replace("<br /></p", "<br /></span")
                .Replace("</p", "<br /></span")
                .Replace("href=\"/", $"href=\"https://{domain}/")
                .Replace("href='/", $"href='https://{domain}/");

            // The last trailing break is dropped, so '<span>a<br /></span>' ends as
            // '<span>a</span>'.
            if (rawHtml != null && rawHtml.EndsWith("<br /></span>"))
            {
                rawHtml = rawHtml.Substring(0, rawHtml.Length - "<br /></span>".Length);
                rawHtml += "</span>";
            }

            return rawHtml;
        }

        public static ICharSequence ToTextFormatted(this string html, string domain)
        {
            // Null, empty or whitespace input returns null.
            if (string.IsNullOrWhiteSpace(html)) return null;
            return global::Android.Text.Html.FromHtml(html.ToStyledHtml(domain));
        }
    }
}

namespace PrileFen.App.Common.Services.Vod
{
    /// <summary>
    /// A generic paragraph rendering a heading and formatted text paragraph.
    /// </summary>
    public class Paragraph
    {
        /// <summary>
        /// The heading.
        /// </summary>
        public string Heading { get; internal set; }

        /// <summary>
        /// The text paragraph.
        /// </summary>
        /// <remarks>
        /// Supports tags like <![CDATA[<strong></strong>]]> or <![CDATA[<b></b>]]>, also emphasized content is supported
        /// <![CDATA[<em></em>]]> or <![CDATA[<i></i>]]>, underlined content is supported <![CDATA[<u></u>]]> or URL links
        /// are supported <![CDATA[<a></a>]]>.
        /// </remarks>
        public string Content { get; internal set; }
    }
}

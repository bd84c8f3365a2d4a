/*
 * About-us content given as a sequence of headed Paragraph entries.
 */
using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    internal class AboutUs
    {
        public IEnumerable<Paragraph> Paragraphs { get; set; }
    }
}

/*
 * Legal imprint of a tenant: a postal address split into name, street, number, zip code, city and
 * country, contact email addresses, website, and additional, legal and disclaimer text.
 * SupportEmailAddresses is the only list, allowing several support contacts, while editor, press
 * and licensing each have a single address. TmdbAttribution is a plain flag that defaults to
 * false.
 */
using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    internal class Imprint
    {
        public string Name { get; set; }
        public string Street { get; set; }
        public string StreetNumber { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }

        public string EmailAddress { get; set; }

        public string Website { get; set; }

        public string AdditionalInformation { get; set; }

        public IEnumerable<string> SupportEmailAddresses { get; set; }

        public string EditorEmailAddress { get; set; }

        public string PressEmailAddress { get; set; }

        public string LicensingEmailAddress { get; set; }

        public string LegalInformation { get; set; }
        public string Disclaimer { get; set; }

        public bool TmdbAttribution { get; set; }
    }
}

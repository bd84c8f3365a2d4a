/*
 * Maps tenant API countries and languages to the public Country and Language types by copying id
 * and name field by field.
 */
namespace PrileFen.App.Common.Services.Vod.Geography
{
    class GeographyService
    {
        public Country GetCountry(Models.Tenant.Geography.Country country) => new Country
        {
            Id = country.Id,
            Name = country.Name
        };

        /// <summary>
        /// Same copy as GetCountry; a null argument throws when its members are read.
        /// </summary>
        public Language GetLanguage(Models.Tenant.Geography.Language language) => new Language
        {
            Id = language.Id,
            Name = language.Name
        };
    }
}

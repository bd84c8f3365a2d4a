namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Persons
{
    /// <summary>
    /// Gender values a tenant person record can carry; Male is the default.
    /// </summary>
    enum Gender
    {
        Male,
        Female
    }
}

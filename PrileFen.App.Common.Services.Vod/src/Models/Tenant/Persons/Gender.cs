namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Persons
{
    /// <summary>
    /// Person gender; Male is the zero value, and Person stores it as nullable.
    /// </summary>
    enum Gender
    {
        Male,
        Female,
        Other
    }
}

/*
 * Account data: id, name, country and correspondence language code, with nullable flags for name
 * change, email verification and two-step verification.
 */
namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Profile
{
    using PrileFen.App.Common.Services.Vod.Models.Tenant.Geography;

    class Account
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool? CanChangeName { get; set; }

        public Country Country { get; set; }

        public string CorrespondenceLanguageIsoCode { get; set; }

        public bool? EmailVerified { get; set; }

        public bool? TwoStepVerification { get; set; }
    }
}

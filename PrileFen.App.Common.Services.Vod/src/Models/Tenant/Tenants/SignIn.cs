/*
 * Sign-in options of a tenant: one optional local option, plus lists of delegated and external
 * providers.
 */
using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    internal class SignIn
    {
        public LocalSignIn Local { get; set; }
        public IEnumerable<DelegatedSignIn> Delegated { get; set; }
        public IEnumerable<ExternalSignIn> External { get; set; }
    }
}

/*
 * Navigation split into primary items, which add a highlight colour, and secondary items; both
 * kinds point at a Target.
 */
using System.Collections.Generic;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Tenants
{
    internal class Navigation
    {
        public IEnumerable<PrimaryNavigationItem> Primary { get; set; }
        public IEnumerable<SecondaryNavigationItem> Secondary { get; set; }
    }
}

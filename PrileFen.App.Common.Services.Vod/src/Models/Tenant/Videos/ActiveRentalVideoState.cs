/*
 * Active rental state: the expiration time may be null, while IsPinRequired is a plain bool,
 * unlike the nullable one in ActiveVideoState.
 */
using System;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Videos
{
    internal class ActiveRentalVideoState : VideoState
    {
        public override VideoStateKind Kind => VideoStateKind.ActiveRental;

        public DateTime? RentalExpirationDateTime { get; set; }

        public bool IsPinRequired { get; set; }
    }
}

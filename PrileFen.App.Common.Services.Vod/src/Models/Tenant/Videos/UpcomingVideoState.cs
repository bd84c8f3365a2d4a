/*
 * Video state of kind Upcoming; ActiveFromDateTime is a non-nullable DateTime, so it reads
 * DateTime.MinValue if never set.
 */
using System;

namespace PrileFen.App.Common.Services.Vod.Models.Tenant.Videos
{
    internal class UpcomingVideoState : VideoState
    {
        public override VideoStateKind Kind => VideoStateKind.Upcoming;

        public DateTime ActiveFromDateTime { get; set; }
    }
}

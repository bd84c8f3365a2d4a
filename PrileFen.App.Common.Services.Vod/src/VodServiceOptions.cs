/*
 * Holds a single option value, a ClientKind, which callers both set and read.
 */
namespace PrileFen.App.Common.Services.Vod
{
    public class VodServiceOptions
    {
        public ClientKind ClientKind { get; set; }
    }
}

/*
 * Two-way result of a device verification; a default value reads as Success.
 */
namespace PrileFen.App.Common.Services.Vod.Authentication
{
    public enum DeviceVerificationResult
    {
        Success,
        Failure
    }
}

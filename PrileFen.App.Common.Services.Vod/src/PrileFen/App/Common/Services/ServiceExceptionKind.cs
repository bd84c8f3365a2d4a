/*
 * Categories of service failure, from unknown errors to permission denial.
 */
namespace PrileFen.App.Common.Services
{
    public enum ServiceExceptionKind
    {
        UnknownError,
        ServiceUnavailable,
        NotFound,
        Validation,
        PermissionDenied
    }
}

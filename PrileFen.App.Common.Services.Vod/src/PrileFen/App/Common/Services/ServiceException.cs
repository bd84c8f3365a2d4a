using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace PrileFen.App.Common.Services
{
    /// <summary>
    /// A service exception is a dedicated exception to indicate an error when dealing with the service.
    /// </summary>
    public class ServiceException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceException"/> class.
        /// </summary>
        /// <param name="kind">The kind of this exception.</param>
        public ServiceException(ServiceExceptionKind kind)
        {
            Kind = kind;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceException"/> class.
        /// </summary>
        /// <param name="kind">The kind of this exception.</param>
        /// <param name="message">The exception message.</param>
        public ServiceException(ServiceExceptionKind kind, string message)
            : base(message)
        {
            Kind = kind;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceException"/> class.
        /// </summary>
        /// <param name="statusCode">The HTTP status code of the response that lead to this service exception.</param>
        public ServiceException(HttpStatusCode statusCode)
            : base(statusCode.ToString())
        {
            // Only four status codes map to specific kinds. Every other code, including 403, 503
            // and success codes, is treated as ServiceUnavailable. The message is the enum name,
            // for example "NotFound".
            switch (statusCode)
            {
                case HttpStatusCode.NotFound:
                    Kind = ServiceExceptionKind.NotFound;
                    break;
                case HttpStatusCode.Unauthorized:
                    Kind = ServiceExceptionKind.PermissionDenied;
                    break;
                case HttpStatusCode.BadRequest:
                    Kind = ServiceExceptionKind.Validation;
                    break;
                case HttpStatusCode.InternalServerError:
                    Kind = ServiceExceptionKind.UnknownError;
                    break;
                default:
                    Kind = ServiceExceptionKind.ServiceUnavailable;
                    break;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceException"/> class.
        /// </summary>
        /// <param name="inner">The inner exception.</param>
        public ServiceException(Exception inner)
            : base(inner.Message, inner)
        {
            // A wrapped ServiceException keeps its kind, so re-wrapping never loses the
            // classification.
            if (inner is ServiceException serviceException)
            {
                Kind = serviceException.Kind;
                return;
            }

            // TaskCanceledException is also thrown when an HttpClient request times out, so
            // timeouts count as unavailability here as well.
            if (inner is TaskCanceledException || inner is HttpRequestException)
            {
                Kind = ServiceExceptionKind.ServiceUnavailable;
                return;
            }

            if (inner is WebException && inner.InnerException != null)
            {
                // The types are matched by simple name rather than by type. This lets
                // platform-specific exception classes that this library cannot reference still be
                // recognised, whatever their namespace.
                if (inner.InnerException.GetType().Name == "UnknownHostException" || inner.InnerException.GetType().Name == "IOException")
                {
                    Kind = ServiceExceptionKind.ServiceUnavailable;
                    return;
                }
            }

            // The same name check is applied to an unwrapped exception, for platforms that throw
            // these directly rather than inside a WebException.
            if (inner.GetType().Name == "UnknownHostException" || inner.GetType().Name == "IOException")
            {
                Kind = ServiceExceptionKind.ServiceUnavailable;
                return;
            }

            Kind = ServiceExceptionKind.UnknownError;
        }

        /// <summary>
        /// Gets the kind of this service exception.
        /// </summary>
        public ServiceExceptionKind Kind { get; private set; }
    }
}

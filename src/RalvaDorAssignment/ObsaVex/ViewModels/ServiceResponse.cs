using System.Net;

namespace ObsaVex.ViewModels
{
    /// <summary>
    /// What the API answers with: a status code, the data and a message
    /// </summary>
    public class ServiceResponse<T>
    {
        /// <summary>
        /// With this constructor Data stays default, which is null for reference types; this is the
        /// form used for error answers.
        /// </summary>
        public ServiceResponse(HttpStatusCode statusCode, string? message)
        {
            StatusCode = statusCode;
            Message = message;
        }

        public ServiceResponse(HttpStatusCode statusCode, T? data, string? message) : this(statusCode, message)
        {
            Data = data;
        }

        /// <summary>
        /// UserController.Answer sends this value as the HTTP status as well as in the body.
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }
        public T? Data { get; set; }
        public string? Message { get; set; }
    }
}

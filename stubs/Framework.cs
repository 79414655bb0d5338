// Stand-in for GALREVAN.Framework and sign-in.
using GALREVAN.Framework.Business;

namespace GALREVAN.Framework.ApiUtils.Responses
{
    public class ResponseObject<T>
    {
        public string Message { get; set; }
        public T Data { get; set; }
    }

    public class ResponseList<T> : ResponseObject<List<T>>
    {
    }
}

namespace GALREVAN.Framework.Business
{
    public class RequestUser
    {
        public Guid ApplicationId { get; set; }
    }
}

namespace GALREVAN.Framework.ApiUtils.Utils
{
    public interface IHttpRequestHelper
    {
        RequestUser GetRequestUser(HttpRequest request);
        Guid? GetApplicationId(HttpRequest request);
    }

    public class HttpRequestHelper : IHttpRequestHelper
    {
        public RequestUser GetRequestUser(HttpRequest request) =>
            Guid.TryParse(request.Headers["X-Application-Id"], out var applicationId) ? new RequestUser { ApplicationId = applicationId } : null;

        public Guid? GetApplicationId(HttpRequest request) =>
            Guid.TryParse(request.Query["appId"], out var applicationId) ? applicationId : null;
    }
}

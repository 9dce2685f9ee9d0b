/*
 * MIME type strings for request bodies: URL-encoded form, multipart form and JSON.
 */
namespace SELLARIO.Identity.Common.Protocol
{
    public static class RequestContentTypes
    {
        public const string ApplicationFormUrlEncoded = "application/x-www-form-urlencoded";
        public const string MultipartFormData = "multipart/form-data";
        public const string ApplicationJson = "application/json";
    }
}

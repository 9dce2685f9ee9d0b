/*
 * Holds the one MIME type, JSON, named for response bodies.
 */
namespace SELLARIO.Identity.Common.Protocol
{
    public static class ResponseContentTypes
    {
        //
        // Summary:
        //     application/json
        public const string ApplicationJson = "application/json";
    }
}

/*
 * Thin wrappers over System.Text.Json. Reading matches property names case-insensitively, and
 * writing produces indented camelCase output.
 */
using System;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace CYRORIO.DataProvider;

public static class JsonUtil
{
    public static T DeserializeObject<T>(string str, bool allowNull = false) where T : class
    {
        // With allowNull, a null string or any parse failure yields null. Without it, both reach
        // the serializer, which throws on null input and on bad JSON.
        if (allowNull)
            if (str == null)
                return null;
        try
        {
            return JsonSerializer.Deserialize<T>(str, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });
        }
        catch (Exception)
        {
            if (allowNull)
                return null;

            throw;
        }
    }

    public static string SerializeObject(object obj)
    {
        return JsonSerializer.Serialize(obj, new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        });
    }
}

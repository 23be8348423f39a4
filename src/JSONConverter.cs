using System.Text.Json;

/// <summary>
/// JSON through System.Text.Json; public fields are included and names match case-insensitively.
/// </summary>
public static class JSONConverter
{
    private static readonly JsonSerializerOptions options = new JsonSerializerOptions
    {
        IncludeFields = true,
        PropertyNameCaseInsensitive = true
    };

    public static T ToObject<T>(string json)
    {
        return JsonSerializer.Deserialize<T>(json, options);
    }

    public static string ToJson(object value)
    {
        return JsonSerializer.Serialize<object>(value, options);
    }
}

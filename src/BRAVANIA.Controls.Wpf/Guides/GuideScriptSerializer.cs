/*
 * Reads and writes GuideScript as indented JSON, from strings or from files, using one shared
 * options object.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace BRAVANIA.Controls.Wpf.Guides;

/// <summary>
/// 引导脚本的 JSON 读写。
/// </summary>
public static class GuideScriptSerializer
{
    /// <summary>
    /// Property names are camelCase and must match that form when reading, because case-insensitive
    /// matching is off. Nulls are left out. Enums are written as camelCase strings, and integer
    /// enum values are still accepted on read.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true) }
    };

    public static string ToJson(GuideScript script)
    {
        return JsonSerializer.Serialize(script, Options);
    }

    public static GuideScript? FromJson(string json)
    {
        // The JSON literal null gives null; malformed JSON throws JsonException.
        return JsonSerializer.Deserialize<GuideScript>(json, Options);
    }

    public static async Task<GuideScript?> LoadAsync(string filePath, CancellationToken cancellationToken = default)
    {
        // Throws if the file does not exist; the stream is disposed once reading ends.
        await using var stream = File.OpenRead(filePath);
        return await JsonSerializer.DeserializeAsync<GuideScript>(stream, Options, cancellationToken).ConfigureAwait(false);
    }

    public static async Task SaveAsync(GuideScript script, string filePath, CancellationToken cancellationToken = default)
    {
        // File.Create overwrites an existing file, truncating it first.
        await using var stream = File.Create(filePath);
        await JsonSerializer.SerializeAsync(stream, script, Options, cancellationToken).ConfigureAwait(false);
    }
}

// Stand-in for APIUtils, the maker's shared library: settings from appsettings.json and the Smart INI.
using APIUtils.Database.Smart.Repository.Odbc;
using Microsoft.Extensions.Configuration;

namespace APIUtils.Settings;

public static class AppSettings
{
    /// <summary>appsettings.json beside the program; an environment variable Section__Key overrides it.</summary>
    public static IConfiguration Configuration { get; } = new ConfigurationBuilder()
        .SetBasePath(AppContext.BaseDirectory)
        .AddJsonFile("appsettings.json", optional: true)
        .AddEnvironmentVariables()
        .Build();

    public static string? GetString(string section, string key) => Configuration.GetSection(section)[key];

    public static bool GetBool(string section, string key) => bool.TryParse(GetString(section, key), out var value) && value;

    public static int GetInt(string section, string key) => int.TryParse(GetString(section, key), out var value) ? value : 0;
}

public interface IIniService
{
    Task<string> FindBySectionAndKey(string section, string key, string defaultValue);
    Task<int> FindIntBySectionAndKey(string section, string key, int defaultValue);
}

/// <summary>
/// Looks a setting up first in the Smart database's INI table, then in the server's smart.ini file
/// (setting Smart:IniPath), else answers the default.
/// </summary>
public class IniService(TransactionContextOdbc ctx) : ConnectionOdbcRepository(ctx), IIniService
{
    public async Task<string> FindBySectionAndKey(string section, string key, string defaultValue)
    {
        var value = await QueryFirstOrDefaultAsync<string>(
            "SELECT INI_VALOR FROM INI WHERE INI_SECAO = ?section? AND INI_CHAVE = ?key?",
            new { section, key });

        if (string.IsNullOrWhiteSpace(value))
            value = FindInFile(section, key);

        return string.IsNullOrWhiteSpace(value) ? defaultValue : value.Trim();
    }

    public async Task<int> FindIntBySectionAndKey(string section, string key, int defaultValue)
    {
        var value = await FindBySectionAndKey(section, key, string.Empty);
        return int.TryParse(value, out var number) ? number : defaultValue;
    }

    private static string? FindInFile(string section, string key)
    {
        var path = AppSettings.GetString("Smart", "IniPath");
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path = Path.Combine(AppContext.BaseDirectory, path)))
            return null;

        string? currentSection = null;
        foreach (var rawLine in File.ReadLines(path))
        {
            var line = rawLine.Trim();
            if (line.StartsWith('[') && line.EndsWith(']'))
                currentSection = line[1..^1].Trim();
            else if (string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase) && line.Contains('='))
            {
                var parts = line.Split('=', 2);
                if (string.Equals(parts[0].Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return parts[1];
            }
        }

        return null;
    }
}

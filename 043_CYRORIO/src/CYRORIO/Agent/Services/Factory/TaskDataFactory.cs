/*
 * Builds TaskData records from plugin results and, on request, reports whether a plugin's
 * serialized data differs from the last data recorded for that plugin. Create wraps the result in
 * RawData with a header of HID, computer, owner, version and time fields. When checkChanges is
 * set, it hashes the JSON and compares it with a per-plugin hash. Those hashes live in a
 * dictionary that is loaded from an encrypted file at construction and rewritten after each change
 * or ResetHashes. Every access to the dictionary locks on the dictionary itself.
 */
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using CYRORIO.Agent.Helpers;
using CYRORIO.Agent.Models;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Stat.Models.Data;
using CYRORIO.Stat.Models.Raw;
using CYRORIO.Utils;
using CYRORIO.Utils.Helpers;
using CYRORIO.Agent.Common.Helpers;
using PluginData = CYRORIO.Plugin.Base.Models.PluginData;

namespace CYRORIO.Agent.Services.Factory;

public sealed class TaskDataFactory : ITaskDataFactory
{
    private readonly ISettingsService _settingsService;
    private readonly string _hashFilePath;
    /// <summary>
    /// Maps the plugin name (RawData.Type) to the Base64 hash of that plugin's last recorded
    /// StatData.
    /// </summary>
    private readonly Dictionary<string, string> _hashDictionary = new();

    public TaskDataFactory(ISettingsService settingsService)
    {
        _settingsService = settingsService;
        _hashFilePath = TaskDataHelper.GetRdhFilePath();
        LoadHashFromFile();
    }

    public TaskData Create(Guid taskGuid, PluginData pluginData, IPluginTaskResult result, bool checkChanges,
        out bool hasChanges)
    {
        // Stays false whenever checkChanges is false.
        hasChanges = false;
        var taskData = new TaskData(taskGuid, new RawData
        {
            Id = result.Guid,
            Time = result.Time,
            StorageGuid = result.StorageGuid,
            Type = pluginData.Name!,
            Header = CreateHeader(_settingsService.GetOwnerId(true), pluginData),
            StatData = JsonConvert.SerializeObject(result.Data)
        });

        if (checkChanges)
        {
            var hash = CreateHash(taskData.RawData.StatData);
            lock (_hashDictionary)
            {
                // Deleting the file on disk resets change tracking, so every plugin type is
                // reported as changed on its next call.
                if (!File.Exists(_hashFilePath))
                {
                    _hashDictionary.Clear();
                }

                // A type never seen, or one whose hash differs, counts as changed and stores the
                // new hash. Identical JSON for the same type reports no change.
                if (!_hashDictionary.TryGetValue(taskData.RawData.Type, out var foundedHash) || foundedHash != hash)
                {
                    _hashDictionary[taskData.RawData.Type] = hash;
                    hasChanges = true;
                }
            }

            if (hasChanges)
            {
                // Runs outside the lock above; SaveHashToFile takes the same lock itself.
                SaveHashToFile();
            }
        }

        return taskData;
    }

    /// <summary>
    /// Persists an empty set, so the next Create for each type reports a change.
    /// </summary>
    public void ResetHashes()
    {
        lock (_hashDictionary)
        {
            _hashDictionary.Clear();
        }

        SaveHashToFile();
    }

    private static HeaderData CreateHeader(Guid ownerId, PluginData? plugin) => new()
    {
        HID = MSP360Data.GetHid(true),
        ComputerName = AppHelper.GetComputerName(),
        OwnerId = ownerId.ToString("D").ToUpper(),
        Version = AppHelper.GetCyrorioAgentAssemblyVersion().ToString(),
        Plugin = new CYRORIO.Stat.Models.Data.PluginData
        {
            Name = plugin?.Name,
            Version = plugin?.Version?.ToString()
        },
        UtcTime = RoundDateTime(TimeHelper.GetUtcTime()),
        LocalUtcTime = RoundDateTime(DateTime.UtcNow),
        UtcOffsetInMinutes = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMinutes
    };

    private static DateTime RoundDateTime(DateTime dateTime)
    {
        // Truncates rather than rounds. A time of 12:00:00.9 becomes 12:00:00, since 9,000,000
        // leftover ticks fall below the 10,000,000 ticks per second.
        var ticks = dateTime.Ticks - dateTime.Ticks % TimeSpan.TicksPerSecond;
        return new DateTime(ticks, dateTime.Kind);
    }

    private static string CreateHash(string? str)
    {
        // SHA-384 yields 48 bytes, which encode to a 64-character Base64 string.
        using var sha512 = SHA384.Create();
        var hashBytes = sha512.ComputeHash(Encoding.UTF8.GetBytes(str!));
        return Convert.ToBase64String(hashBytes);
    }

    private void SaveHashToFile()
    {
        var folder = Path.GetDirectoryName(_hashFilePath)!;
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        lock (_hashDictionary)
        {
            try
            {
                // Each entry is written as key, SplitSymbol, value, and entries are joined by
                // SplitSymbol2; LoadHashFromFile splits in the reverse order.
                var data = string.Join(Constants.SplitSymbol2, _hashDictionary.Select(p => p.Key + Constants.SplitSymbol + p.Value).ToArray());
                data = CryptoHelper.SimpleEncrypt(data, Constants.Key, null!, CryptoAlgorithm.Custom);
                File.WriteAllText(_hashFilePath, data);
            }
            catch
            {
                // A failed write clears the in-memory hashes, so every type is reported as changed
                // next time. Folder creation above sits outside this try, so its exceptions
                // propagate.
                _hashDictionary.Clear();
            }
        }
    }

    private void LoadHashFromFile()
    {
        // With no file the dictionary starts empty, so each type's first checked Create reports a
        // change.
        if (!File.Exists(_hashFilePath))
        {
            return;
        }

        try
        {
            lock (_hashDictionary)
            {
                _hashDictionary.Clear();
                var content = File.ReadAllText(_hashFilePath);
                content = CryptoHelper.SimpleDecrypt(content, Constants.Key, null!, CryptoAlgorithm.Custom);
                if (string.IsNullOrWhiteSpace(content))
                {
                    return;
                }

                var lines = content.Split(Constants.SplitSymbol2);
                if (lines.Length == 0)
                {
                    return;
                }

                foreach (var line in lines)
                {
                    var parts = line.Split(Constants.SplitSymbol);
                    // An entry without a separator, or a duplicate key, throws and jumps to the
                    // catch below.
                    _hashDictionary.Add(parts[0], parts[1]);
                }
            }
        }
        catch
        {
            // Rewrites the file from whatever entries were parsed before the failure.
            SaveHashToFile();
        }
    }
}

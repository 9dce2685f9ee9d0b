using CYRORIO.Stat.Models.Data;
using CYRORIO.Stat.Models.Helpers;
using CYRORIO.Stat.Models.Raw;
using MessagePack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CYRORIO.Libraries.Tests;

public class StatModelsTests
{
    [Fact]
    public void RawDataRoundTripsThroughMessagePackAndIsUploadedAsJsonWithRawStatData()
    {
        var time = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        var raw = new RawData
        {
            Id = Guid.NewGuid(), Time = time, StorageGuid = Guid.NewGuid(), Type = "hdd",
            Header = new HeaderData
            {
                HID = "hid-1", ComputerName = "pc", OwnerId = Guid.NewGuid().ToString("D").ToUpper(), Version = "1.2.3",
                Plugin = new PluginData { Name = "hdd", Version = "4.5" }, UtcTime = time, LocalUtcTime = time, UtcOffsetInMinutes = 60
            },
            StatData = JsonConvert.SerializeObject(new[] { new { Letter = "C:", Size = 10 } })
        };

        // The agent buffers records as MessagePack with the standard resolver.
        var back = MessagePackSerializer.Deserialize<RawData>(MessagePackSerializer.Serialize(raw));
        Assert.Equal(raw.ToString(), back.ToString());
        Assert.Equal((raw.Id, raw.StorageGuid, raw.Header.OwnerId, raw.Header.Plugin.Name, raw.Header.Plugin.Version, raw.Header.UtcOffsetInMinutes),
            (back.Id, back.StorageGuid, back.Header.OwnerId, back.Header.Plugin.Name, back.Header.Plugin.Version, back.Header.UtcOffsetInMinutes));
        Assert.Equal(time, back.Header.UtcTime.ToUniversalTime());

        // Uploaded as JSON, StatData is embedded as JSON, not as a quoted string.
        var json = JObject.Parse(JsonConvert.SerializeObject(back));
        Assert.Equal("C:", (string)json["StatData"][0]["Letter"]);
        Assert.Equal("hid-1", (string)json["Header"]["HID"]);
        Assert.Equal("4.5", (string)json["Header"]["Plugin"]["Version"]);
    }

    [Fact]
    public void OnlyStorageTypesAreBuffered()
    {
        var names = StatHelper.GetStatTypes(true).Select(t => t.Name).ToArray();
        Assert.Contains("antivirus", names);
        Assert.Contains("summary", names);
        Assert.DoesNotContain("software", names);
        Assert.DoesNotContain("livealert", names);
        Assert.Equal("domain", StatHelper.GetStatTypeByName("Domain").Name);
        Assert.Equal("antivirus", StatHelper.GetStatTypeByType(typeof(List<CYRORIO.Stat.Models.Entities.AntivirusInfo>)).Name);
    }
}

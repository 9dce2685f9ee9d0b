using CYRORIO.Plugin.Commands.Model;

namespace CYRORIO.DataProvider;

public interface IPrivateData
{
    PrivateData PrivateData { get; set; }
}

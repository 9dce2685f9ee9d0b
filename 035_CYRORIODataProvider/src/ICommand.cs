using CYRORIO.Plugin.Commands.Model;

namespace CYRORIO.DataProvider;

public interface ICommand
{
    Command Command { get; set; }
    bool IsSchedule { get; }
    bool IsAsyncExecutionRequired { get; }
    string ID { get; }
}

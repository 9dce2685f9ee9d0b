using CYRORIO.Plugin.Base.Models;

namespace CYRORIO.Plugin.Base.Interfaces
{
    public interface IReportRegistrator
    {
        void RegisterMessage(ReportMessage message);
        void RegisterChannelMessage(ReportChannelMessage message);
        void RegisterSuccessResult(ReportSuccessResult result);
        void RegisterFailureResult(ReportFailureResult result);
    }
}

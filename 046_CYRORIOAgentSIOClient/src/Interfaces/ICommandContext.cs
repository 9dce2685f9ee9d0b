/*
 * Defines the operations a remote command can run on the agent, such as SNMP discovery and device
 * queries, IP scanning, downloads, updates, service control, diagnostics, settings and
 * wake-on-LAN. IError gives a failure as a numeric code, a caption and a description.
 */
using System;

namespace CYRORIO.Agent.SIO.Client.Interfaces
{
    public interface ICommandContext
    {
        /// <summary>
        /// The SNMP and scan operations take the request data as a raw string along with the id of
        /// the channel it came on.
        /// </summary>
        void DiscoverySnmpDevices(string data, string channelId);
        void ScanSnmpDevices(string data, string channelId);
        void GetSnmpDeviceState(string data, string channelId);
        void GetSnmpDeviceInfo(string data, string channelId);
        void LoginSnmpDevice(string data, string channelId);
        void ScanIpAddresses(string data, string channelId);
        /// <summary>
        /// Unlike the SNMP calls above, this one takes no channel id and returns its result as a
        /// string.
        /// </summary>
        string GetSnmpDeviceOids(string data);

        void Download(string data);
        void NotifyMessage(string data);
        void ForceGroupTask(Guid groupTaskGuid);
        string ForceUpdate(string newBuildUrl);
        void RegenerateClientHID();
        void Stop();
        void Restart();

        void SendDiagnosticLog(string profile, string message);
        void UnistalClientCommand(string profile);

        /// <summary>
        /// Runs the named command with its arguments for a profile and returns a string result.
        /// </summary>
        string ExecuteCommand(string profile, string commandName, string[] arguments);
        void Pause(string time);
        void Continue();

        string GetServiceInfo();
        void UpdateSettings(string data);
        void SetDebugMode(bool value);
        void DeleteDebugConfig();
        string GetAgentTasks(string data);
        void CancelAgentTasks(string data);
        void NetworkAgentOn();
        void NetworkAgentOff();

        void WakeOnLan(string macAddress);
    }

    public interface IError
    {
        int ErrorCode { get; }
        string Caption { get; }
        string Description { get; }
    }
}

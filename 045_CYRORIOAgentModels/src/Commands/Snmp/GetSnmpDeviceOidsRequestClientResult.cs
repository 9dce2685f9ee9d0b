/*
 * Adds a raw byte payload to the inherited error-response fields; Newtonsoft writes byte arrays as
 * base64 strings.
 */
namespace CYRORIO.Agent.Models.Commands.Snmp;

public class GetSnmpDeviceOidsRequestClientResult : ErrorResponseData
{
    public byte[] ZipData { get; set; }
}

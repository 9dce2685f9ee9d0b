/*
 * Server reply with UTC time, an optional URL whitelist and a maximum upload file size.
 */
using System;

namespace CYRORIO.Agent.Models;


public class ServerResponseData : ErrorResponseData
{
    public DateTime ServerUtcTime { get; set; }
    public string[]? UrlWhiteList { get; set; }
    public long MaxUploadFileSize { get; set; }
}

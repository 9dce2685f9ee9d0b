using System.IO.Compression;
using System.IO.Pipes;
#if WINDOWS
using Microsoft.Win32;
#endif
using System.Text.RegularExpressions;

using CYRORIO.Agent.Constants;
using CYRORIO.Control.Models;
using CYRORIO.Utils.Schedule;
using CYRORIO.Utils.Helpers;
using CYRORIO.Utils.Schedule.Enums;
using Microsoft.Extensions.Logging;

namespace CYRORIO.Agent.Services.Support;

public sealed class SecurityService : ISecurityService
{
    private readonly ILogger<CommandService>? _log;
    private volatile string[]? _urlWhiteList;

    public SecurityService(ILoggerFactory? loggerFactory)
    {
        this._log = loggerFactory?.CreateLogger<CommandService>();
    }

    #region Security
    
    public string[]? UrlWhiteList
    {
        get => this._urlWhiteList;
        set => this._urlWhiteList = value;
    }

    public bool CheckUrlInWhiteList(string url, bool throwException = true)
    {
        bool isFound = false;
        if (this._urlWhiteList != null && this._urlWhiteList.Any())
        {
            isFound = this._urlWhiteList
                .Where((b) => !string.IsNullOrWhiteSpace(b))
                .Any((b) => Regex.IsMatch(url, b, RegexOptions.IgnoreCase));
        }
        
        if(!isFound && throwException)
            throw new Exception(Resources.URL_check_for_the + url + Resources.is_forbidden);

        return isFound;
    }

    #endregion Security
}

/*
 * Adds a Users string array to whatever SoftwareInfo carries. The array has no default, so it is
 * null until assigned.
 */
using System.Runtime.Caching;

using Microsoft.Win32;

using CYRORIO.Plugin.Software.WinGet;
using CYRORIO.Plugins.Extensions.ProcessAsyncExecutor;
using CYRORIO.Plugins.Shared.Software;
using CYRORIO.Stat.Models;
using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.Plugins.Shared.Software
{
  public class UsersSoftwareInfo : SoftwareInfo
  {
    public string[] Users { get; set; }
  }
}

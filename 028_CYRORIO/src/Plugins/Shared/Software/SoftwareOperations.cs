/*
 * Three result shapes that only carry data. Each has a completion flag and a reboot-required flag;
 * the uninstall result adds ErrorMessage, the winget result adds Message, and the search result
 * adds Message plus a list of SoftwareWinGetSearchInfo entries. The string and list properties are
 * nullable with no defaults, so they stay null until set.
 */
using System.Collections.Generic;
using System.Runtime.Caching;

using Microsoft.Win32;

using CYRORIO.Plugin.Software.WinGet;
using CYRORIO.Plugins.Extensions.ProcessAsyncExecutor;
using CYRORIO.Plugins.Shared.Software;
using CYRORIO.Stat.Models;
using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.Plugins.Shared.Software
{
  [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
  public class UninstallProductResult
  {
    public bool IsCompletedSuccessfully { get; set; }
    public bool IsRebootRequired { get; set; }
    public string? ErrorMessage { get; set; }
  }

  [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
  public class WingetProductResult
  {
    public bool IsCompletedSuccessfully { get; set; }
    public bool IsRebootRequired { get; set; }
    public string? Message { get; set; }
  }

  [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
  public class WingetSearchResult
  {
    public bool IsCompletedSuccessfully { get; set; }
    public bool IsRebootRequired { get; set; }
    public string? Message { get; set; }
    public List<SoftwareWinGetSearchInfo>? SearchResult { get; set; }
  }
}

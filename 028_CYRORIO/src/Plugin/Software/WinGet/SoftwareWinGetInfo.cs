/*
 * Plain property bags: SoftwareWinGetInfo holds one parsed list or upgrade row,
 * SoftwareWinGetSearchInfo holds a search pick plus its Publisher, and SoftwareWinGetInstallInfo
 * pairs Software with Result and Error strings.
 */
using System;

namespace CYRORIO.Plugin.Software.WinGet
{
  public class SoftwareWinGetInfo
  {
    public string Name { get; set; } = null;
    public string Id { get; set; } = null;    
    public string Version { get; set; } = null;
    public string Available { get; set; } = null;
    public string Source { get; set; } = null;
    /// <summary>
    /// False when the name cell was empty or ended in an ellipsis.
    /// </summary>
    public bool NameFull { get; set; } = false;
  }

  public class SoftwareWinGetSearchInfo
  {
    public bool Found { get; set; } = false;
    public string SearchText { get; set; } = null;
    public string SearchMatch { get; set; } = null;
    public string SearchError { get; set; } = null;
    public string Name { get; set; } = null;
    public string Id { get; set; } = null;
    public string Version { get; set; } = null;
    public string Publisher { get; set; } = null;
    /// <summary>
    /// Exit code of the search run only, not of the later show run.
    /// </summary>
    public int ExitCode { get; set; } = 0;    
  }

  public class SoftwareWinGetInstallInfo
  {
    public string Software { get; set; } = null;
    public string Result { get; set; } = null;
    public string Error { get; set; } = null;
  }
}

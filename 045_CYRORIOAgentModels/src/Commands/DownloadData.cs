/*
 * Property bag for a download command: source URL, target path and name, and optional run
 * settings; warning 8618 is off, so unset strings stay null.
 */
using System.Diagnostics.CodeAnalysis;

namespace CYRORIO.Agent.Models.Commands;

#pragma warning disable 8618

public class DownloadData
{
    public string Url { get; set; }
    public string FilePath { get; set; }
    public string FileName { get; set; }
    public bool Run { get; set; }
    public string Command { get; set; }
    public string Arguments { get; set; }
    public int WaitTimeInSeconds { get; set; }
    public bool Temporary { get; set; }
}

#pragma warning restore 8618

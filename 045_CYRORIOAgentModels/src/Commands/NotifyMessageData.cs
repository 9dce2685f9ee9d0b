/*
 * Holds a typed notification with title and detail, and renders it either pipe-joined or as
 * readable text.
 */
using CYRORIO.Agent.Models.Commands.Enums;

namespace CYRORIO.Agent.Models.Commands;


public class NotifyMessageData
{
    public NotifyType Type { get; set; }
    public string Title { get; set; } = null!;
    public string Detail { get; set; } = null!;

    /// <summary>
    /// With Title "A" and Detail "B" this yields "&lt;Type&gt;|A|B".
    /// </summary>
    public string Serialize()
    {
        return $"{Type}|{Title}|{Detail}";
    }
    
    public override string ToString()
    {
        return $"[Type: {Type}, Title: {Title}, Detail: {Detail}";
    }
}

/*
 * Settings request adding no fields; it carries only what BaseRequestData holds.
 */
namespace CYRORIO.Agent.Models;


public class SettingsRequestData : BaseRequestData
{
}

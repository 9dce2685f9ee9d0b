/*
 * Event kinds; None is zero, so an unset field reads as None.
 */
namespace CYRORIO.Control.Models.Enums
{
	public enum EventType
	{
		None = 0,
		CyrorioAgentStarted = 1
	}
}

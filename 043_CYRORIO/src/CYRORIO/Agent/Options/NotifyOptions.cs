/*
 * Holds notification settings, disabled by default, with Level starting at NotifyType.Low from the
 * imported enum.
 */
using CYRORIO.Agent.Models.Commands.Enums;

namespace CYRORIO.Agent.Options
{
	public class NotifyOptions
	{
		private bool _enabled;
		private NotifyType _level = NotifyType.Low;

		public bool Enabled { get => _enabled; set => _enabled = value; }
		public NotifyType Level { get => _level; set => _level = value; }
	}
}

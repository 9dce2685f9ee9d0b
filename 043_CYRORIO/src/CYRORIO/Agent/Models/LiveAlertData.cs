/*
 * Extends LiveAlertInfo with a hash and an optional send time; Hash returns null until assigned
 * despite its non-null type.
 */
using CYRORIO.Stat.Models.Entities.Alerts;

namespace CYRORIO.Agent.Models
{
	public class LiveAlertData : LiveAlertInfo
    {
		private string? _hash;
		private DateTimeOffset? _dateSent;

		public string Hash { get => _hash!; set => _hash = value; }
		public DateTimeOffset? DateSent { get => _dateSent; set => _dateSent = value; }
	}
}

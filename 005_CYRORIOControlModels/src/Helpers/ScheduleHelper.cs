/*
 * Builds a typed schedule object from a ScheduleType and its JSON data, given either as a parsed
 * JToken or as raw JSON text. Both overloads map the same six ScheduleType values to the same six
 * data classes, so a new schedule kind must be added to each.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CYRORIO.Control.Models.Enums;
using CYRORIO.Utils.Schedule;

namespace CYRORIO.Control.Models.Helpers
{
	public static class ScheduleHelper
	{
		public static ScheduleBase GetSchedule(ScheduleType type, JToken token)
		{
			// None, null data, or any value outside the six known kinds returns null rather than
			// throwing.
			if (type == ScheduleType.None || token == null)
				return null;

			if (type == ScheduleType.OneTime)
				return token.ToObject<ScheduleOneTimeData>();

			if (type == ScheduleType.DailyOneTime)
				return token.ToObject<ScheduleDailyOneTimeData>();

			if (type == ScheduleType.DailyEveryTime)
				return token.ToObject<ScheduleDailyEveryTimeData>();

			if (type == ScheduleType.WeeklyOneTime)
				return token.ToObject<ScheduleWeeklyOneTimeData>();

			if (type == ScheduleType.WeeklyEveryTime)
				return token.ToObject<ScheduleWeeklyEveryTimeData>();

			if (type == ScheduleType.MonthlyOneTime)
				return token.ToObject<ScheduleMonthlyOneTimeData>();

			return null;
		}

		public static ScheduleBase GetSchedule(ScheduleType type, string data)
		{
			// Empty or whitespace-only text counts as missing, so "  " returns null before any
			// parsing.
			if (type == ScheduleType.None || string.IsNullOrWhiteSpace(data))
				return null;

			if (type == ScheduleType.OneTime)
				return JsonConvert.DeserializeObject<ScheduleOneTimeData>(data);

			if (type == ScheduleType.DailyOneTime)
				return JsonConvert.DeserializeObject<ScheduleDailyOneTimeData>(data);

			if (type == ScheduleType.DailyEveryTime)
				return JsonConvert.DeserializeObject<ScheduleDailyEveryTimeData>(data);

			if (type == ScheduleType.WeeklyOneTime)
				return JsonConvert.DeserializeObject<ScheduleWeeklyOneTimeData>(data);

			if (type == ScheduleType.WeeklyEveryTime)
				return JsonConvert.DeserializeObject<ScheduleWeeklyEveryTimeData>(data);

			if (type == ScheduleType.MonthlyOneTime)
				return JsonConvert.DeserializeObject<ScheduleMonthlyOneTimeData>(data);

			return null;
		}
	}
}

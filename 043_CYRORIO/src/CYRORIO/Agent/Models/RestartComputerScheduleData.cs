/*
 * Holds a restart schedule entry, made of a code, a time and a message, that cannot change after
 * construction.
 */
namespace CYRORIO.Agent.Models
{
	public class RestartComputerScheduleData
    {
		private string _code;
		private DateTime _dateTime;
		private string _message;

		/// <summary>
		/// This is the only place values are set; arguments are stored unchecked, so a null passed
		/// in is kept.
		/// </summary>
		public RestartComputerScheduleData(string code, DateTime dateTime, string message)
		{
			Code = code;
			DateTime = dateTime;
			Message = message;
		}

		public string Code { get => _code; private set => _code = value; }
		public DateTime DateTime { get => _dateTime; private set => _dateTime = value; }
		public string Message { get => _message; private set => _message = value; }
	}
}

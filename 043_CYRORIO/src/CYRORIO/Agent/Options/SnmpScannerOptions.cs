/*
 * Holds two scanner delay settings, defaulting to 30 and 300, with a one-line text form.
 */
namespace CYRORIO.Agent.Options
{
	public class SnmpScannerOptions
	{
		private int _initialDelayInSeconds = 30;
		private int _delayInSeconds = 300;

		public int InitialDelayInSeconds { get => _initialDelayInSeconds; set => _initialDelayInSeconds = value; }
		public int DelayInSeconds { get => _delayInSeconds; set => _delayInSeconds = value; }

		/// <summary>
		/// Defaults print as "Initial Delay: 30, Delay: 300".
		/// </summary>
		public override string ToString()
		{
			return $"Initial Delay: {InitialDelayInSeconds}, Delay: {DelayInSeconds}";
		}
	}
}

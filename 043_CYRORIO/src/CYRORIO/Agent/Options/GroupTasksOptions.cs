/*
 * Holds three settings for grouped tasks: by default an initial delay of 30, a delay of 10 and a
 * storage task limit of 10.
 */
namespace CYRORIO.Agent.Options
{
	public class GroupTasksOptions
	{
		private int _initialDelayInSeconds = 30;
		private int _delayInSeconds = 10;
		private int _storageTaskLimit = 10;

		public int InitialDelayInSeconds { get => _initialDelayInSeconds; set => _initialDelayInSeconds = value; }
		public int DelayInSeconds { get => _delayInSeconds; set => _delayInSeconds = value; }
		public int StorageTaskLimit { get => _storageTaskLimit; set => _storageTaskLimit = value; }

		/// <summary>
		/// With defaults this gives "Initial Delay: 30, Delay: 10, Tasks: 10".
		/// </summary>
		public override string ToString()
        {
			return $"Initial Delay: {InitialDelayInSeconds}, Delay: {DelayInSeconds}, Tasks: {StorageTaskLimit}";
		}
	}
}

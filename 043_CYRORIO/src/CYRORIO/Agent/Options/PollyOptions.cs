/*
 * Groups retry and circuit breaker settings in two nested objects, both created up front.
 */
namespace CYRORIO.Agent.Options
{
	public class PollyOptions
	{
		/// <summary>
		/// Creating them here lets callers set nested values such as Retry.Count without first
		/// creating the object.
		/// </summary>
		private RetryOptions _retry = new();
		private CircuitBreakerOptions _circuitBreaker = new();

		public RetryOptions Retry { get => _retry; set => _retry = value; }
		public CircuitBreakerOptions CircuitBreaker { get => _circuitBreaker; set => _circuitBreaker = value; }

		public class RetryOptions
		{
			/// <summary>
			/// Defaults are a count of 2 and an initial sleep of 2.
			/// </summary>
			private int _count = 2;
			private int _initialSleepInSeconds = 2;

			public int Count { get => _count; set => _count = value; }
			public int InitialSleepInSeconds { get => _initialSleepInSeconds; set => _initialSleepInSeconds = value; }
		}

		public class CircuitBreakerOptions
		{
			/// <summary>
			/// Defaults are a failure threshold of 0.5, a sampling duration of 30, a minimum
			/// throughput of 20 and a break duration of 300.
			/// </summary>
			private double _failureThreshold = 0.5;
			private int _samplingDurationInSeconds = 30;
			private int _minimumThroughput = 20;
			private int _durationOfBreakInSeconds = 300;

			public double FailureThreshold { get => _failureThreshold; set => _failureThreshold = value; }
			public int SamplingDurationInSeconds { get => _samplingDurationInSeconds; set => _samplingDurationInSeconds = value; }
			public int MinimumThroughput { get => _minimumThroughput; set => _minimumThroughput = value; }
			public int DurationOfBreakInSeconds { get => _durationOfBreakInSeconds; set => _durationOfBreakInSeconds = value; }
		}
	}
}

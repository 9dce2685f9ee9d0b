using System;

namespace CYRORIO.Plugin.Commands
{
    /// <summary>The performance counters the process monitor reads could not be used.</summary>
    public class CountersInitializationErrorException : RootException
    {
        public CountersInitializationErrorException(string information, Exception ex = null) : base(
            5052, $"Cannot initialize performance counters. {information}", ex)
        {
        }
    }
}

namespace CYRORIO.Plugins.Shared.Runtime
{
    internal static class DoubleExtensions
    {
        public static double Round(this double x, int digits = 2) => CYRORIO.Root.Units.Round(x, digits);
    }
}

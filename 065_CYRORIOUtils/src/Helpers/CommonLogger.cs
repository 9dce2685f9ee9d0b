/*
 * Keeps one process-wide ILogger in a static field that Set replaces and Core returns; Core is
 * null until Set is first called.
 */
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using CYRORIO.Utils.Exceptions;


namespace CYRORIO.Utils.Helpers
{
	public class CommonLogger
    {
        /// <summary>
        /// 核心日志对象
        /// </summary>
        private static ILogger _Core = null;

        public static void Set(ILogger logger)
        {
            _Core = logger;
        }

        public static ILogger Core { get => _Core;}
    }
}

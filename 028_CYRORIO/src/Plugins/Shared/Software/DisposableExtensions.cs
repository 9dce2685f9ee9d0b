using System;
using System.Collections.Generic;

namespace CYRORIO.Plugins.Shared.Software
{
    internal static class DisposableExtensions
    {
        /// <summary>
        /// Yields the item (null included) and disposes it once the enumeration ends.
        /// </summary>
        public static IEnumerable<T> Use<T>(this T disposable) where T : class, IDisposable
        {
            try
            {
                yield return disposable;
            }
            finally
            {
                disposable?.Dispose();
            }
        }
    }
}

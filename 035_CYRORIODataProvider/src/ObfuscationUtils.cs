namespace CYRORIO.DataProvider
{
    using CYRORIO.Plugin.Base.Interfaces;

    using System;
    using System.Linq;
    using System.Reflection;

    internal static class ObfuscationUtils
    {
        /// <summary>
        /// True for framework core types or types marked with Exclude = true.
        /// </summary>
        internal static bool EnsureTypeIsNonObfuscable<T>() =>
            typeof(T).Assembly == typeof(int).Assembly
            || typeof(T).GetCustomAttributes(typeof(ObfuscationAttribute)).OfType<ObfuscationAttribute>().Count(x => x.Exclude) > 0;
    }
}

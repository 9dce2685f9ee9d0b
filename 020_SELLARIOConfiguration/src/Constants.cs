/*
 * Holds the shared names used when loading configuration: the config folder name,
 * environment-variable and command-line keys, and standard environment names, of which Production
 * is the fallback.
 */
using System;

namespace SELLARIO.Configuration
{
    public static class Constants
    {
        /// <summary>
        /// Base folder name; the environment-specific folder appends a dot and the lowercased
        /// environment name.
        /// </summary>
        public const string LocalConfigDirectory = "config";
        public const string AppEnvironmentKey = "APP_ENVIRONMENT";
        public const string ASPEnvironmentKey = "ASPNETCORE_ENVIRONMENT";

        public const string ServiceVersionKey = "SERVICE_VERSION";
        public const string AppVersionKey = "APP_VERSION";
        

        //Command line keys
        public const string CliEnvironmentKey = "environment";
        public const string CliVersionKey = "version";


        //Environment name constants
        public const string EnvironmentNameDev = "Development";
        public const string EnvironmentNameStage = "Stage";
        public const string EnvironmentNameProd = "Production";
    }
}

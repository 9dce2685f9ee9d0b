/*
 * Builds an IConfiguration from layered sources and reads application and service details out of
 * it. CreateConfiguration stacks JSON and XML files from a config folder and then its
 * environment-specific sibling, followed by environment variables, so later sources override
 * earlier keys. GetEnvironmentName decides the environment: it checks a command-line argument,
 * then two environment variables, and falls back to Production. That same lookup picks the sibling
 * folder and fills EnvironmentName on the info objects. GetServiceInformation also lets a
 * command-line argument or environment variable replace the configured Version.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;

using Microsoft.Extensions.Configuration;

using SELLARIO.Configuration;


namespace SELLARIO.Configuration
{
    public static class ConfigExtensions
    {
        /// <summary>
        /// Uses the process working directory, not the assembly folder, as the root for config
        /// files. errorHandler receives a message naming the failing file's path, together with the
        /// exception raised while loading it.
        /// </summary>
        public static IConfiguration CreateConfiguration(Action<string,Exception> errorHandler)
        {
            var currentDir = Directory.GetCurrentDirectory();
            var builder = new ConfigurationBuilder()
                            .AddFileConfiguration(currentDir)
                            .AddEnvironmentConfiguration()
                            .AddEnvironmentVariables()
                            .SetFileLoadExceptionHandler(ctx => {
                                var message = $"An error occurred while loading configuration from {ctx.Provider.Source.Path}";
                                errorHandler(message, ctx.Exception);
                            });

            return builder.Build();
        }

        /// <summary>
        /// Add configuration from files
        /// </summary>
        public static IConfigurationBuilder AddFileConfiguration(this IConfigurationBuilder builder, string rootDir = null)
        {
            // Falls back to the folder of the running assembly when no root is given, for example
            // when rootDir is null or only spaces.
            var workDir = string.IsNullOrWhiteSpace(rootDir)
                ? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
                : rootDir;

            if (!Directory.Exists(workDir))
                throw new Exception($"Directory '{workDir}' not exists.");

            // Resolved once here. For example, root "/app" with environment "Stage" loads
            // /app/config first and then /app/config.stage, whose keys override the shared ones
            // because later sources win.
            var envName = GetEnvironmentName();
            var configurationDir = Path.Combine(workDir, Constants.LocalConfigDirectory);

            //root configuration
            AddConfigurationDir(builder, configurationDir);     

            //  configuration of specific environment
            configurationDir = Path.Combine(workDir, $"{Constants.LocalConfigDirectory}.{envName.ToLower()}");           
            AddConfigurationDir(builder, configurationDir);            

            return builder;
        }

        /// <summary>
        /// Add configuration from environment variables
        /// </summary>
        public static IConfigurationBuilder AddEnvironmentConfiguration(this IConfigurationBuilder builder)
        {
            return builder.AddEnvironmentVariables();
        }

        /// <summary>
        /// Add files from directory to configuration builder
        /// </summary>
        public static IConfigurationBuilder AddConfigurationDir(this IConfigurationBuilder builder, string configurationDir = null)
        {
            // A missing folder, including a null path, is skipped silently, so the
            // environment-specific folder is optional.
            if (!Directory.Exists(configurationDir))
                return builder;

            // Searches subfolders too. All JSON files are added before all XML files, so within
            // one folder an XML file overrides a JSON key of the same name.
            var filePaths = Directory.EnumerateFiles(configurationDir, "*.json", SearchOption.AllDirectories)
                                .Concat(Directory.EnumerateFiles(configurationDir, "*.xml", SearchOption.AllDirectories))
                                .ToArray();

            foreach (var cPath in filePaths)
            {
                AddConfFile(builder, cPath);
            }
    
            return builder;
        }
             
        /// <summary>
        /// Get Application information from configuration.
        /// </summary>
        public static AppInformation GetAppInformation(this IConfiguration configuration)
        {
            var section = configuration.GetSection("Application");

            // Get returns null when the section has no values; in that case an empty
            // AppInformation with blank strings is used.
            var appInfo = section != null
                ? section.Get<AppInformation>()
                : null;

            if (appInfo == null)
                appInfo = new AppInformation();
            
            // Host and environment always overwrite whatever the Application section set, while
            // Version here comes only from configuration.
            appInfo.HostName = System.Environment.MachineName;
            appInfo.EnvironmentName = GetEnvironmentName();

            return appInfo;
        }

        /// <summary>
        /// Get Service information from configuration.
        /// </summary>
        public static ServiceInformation GetServiceInformation(this IConfiguration configuration)
        {
            var section = configuration.GetSection("Service");

            var srvInfo = section != null
                ? section.Get<ServiceInformation>()
                : null;

            if (srvInfo == null)
                srvInfo = new ServiceInformation();

            srvInfo.HostName = System.Environment.MachineName;
            srvInfo.EnvironmentName = GetEnvironmentName();
            // For example, config Version "1.0" with APP_VERSION "2.1" yields "2.1"; with no
            // version argument or variables set, "1.0" stays.
            srvInfo.Version = GetAppVersion(srvInfo);            

            return srvInfo;
        }

        /// <summary>
        /// Get environment name. 
        /// Try to detect in follows:        
        /// Env parameter:    
        ///     --environment=(dev|prod|stage|MyEnviromentName)
        /// 
        /// Environment variables:    
        ///     APP_ENVIRONMENT      
        ///     ASPNETCORE_ENVIRONMENT    
        ///     
        /// If no environment detected return Production
        /// </summary>
        public static string GetEnvironmentName()
        {
            var envParamKey = $"--{Constants.CliEnvironmentKey}=";

            // Takes the first argument containing "--environment=" and keeps the text between the
            // first and second '=', so "--environment=stage" gives "stage". The value keeps its
            // case; only the folder name built from it is lowercased.
            var environmentName = System
                                    .Environment
                                    .GetCommandLineArgs()
                                    .FirstOrDefault(a => a.Contains(envParamKey))?
                                    .Split('=')?
                                    .ElementAt(1)?.Trim();

            if (string.IsNullOrWhiteSpace(environmentName))
                environmentName = System
                                    .Environment
                                    .GetEnvironmentVariable("APP_ENVIRONMENT")?.Trim();

            if (string.IsNullOrWhiteSpace(environmentName))
                environmentName = System
                                    .Environment
                                    .GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")?.Trim();

            // Returns Production when the argument, APP_ENVIRONMENT and ASPNETCORE_ENVIRONMENT are
            // all missing or blank.
            return !string.IsNullOrWhiteSpace(environmentName)
                    ? environmentName
                    : Constants.EnvironmentNameProd;
        }

        /// <summary>
        /// Get application version. 
        /// Try to detect in follows:        
        /// Env parameter:    
        ///     --version=(1.2.1.1)
        /// 
        /// Environment variables:    
        ///     APP_VERSION      
        ///     SERVICE_VERSION    
        ///     
        /// If no version detected return version from AppInformation parameter
        /// </summary>
        private static string GetAppVersion(AppInformation appInfo)
        {
            // The configured version, or an empty string, is the last fallback.
            var version = string.IsNullOrWhiteSpace(appInfo?.Version) ? "" : appInfo.Version;

            var verParamKey = $"--{Constants.CliVersionKey}=";
                
            // Parses arguments the same way as GetEnvironmentName, using "--version="; APP_VERSION
            // is checked before SERVICE_VERSION.
            var envVersion = System
                                .Environment
                                .GetCommandLineArgs()
                                .FirstOrDefault(a => a.Contains(verParamKey))?
                                .Split('=')?
                                .ElementAt(1)?.Trim();

            if (string.IsNullOrWhiteSpace(envVersion))
                envVersion = System
                                .Environment
                                .GetEnvironmentVariable("APP_VERSION")?.Trim();

            if (string.IsNullOrWhiteSpace(envVersion))
                envVersion = System
                                .Environment
                                .GetEnvironmentVariable("SERVICE_VERSION")?.Trim();

            return !string.IsNullOrWhiteSpace(envVersion) ? envVersion : version;
        }

        /// <summary>
        /// Add configuration file to configuration builder
        /// </summary>
        private static string AddConfFile(IConfigurationBuilder builder, string filePath)
        {
            var fileInfo = new FileInfo(filePath);

            switch (fileInfo.Extension.ToLower())
            {
                case ".json":
                    // With optional false and reloadOnChange true, the file must exist at build
                    // time and is watched for edits afterwards.
                    builder.AddJsonFile(filePath, optional: false, reloadOnChange: true);
                    break;
                case ".xml":
                    builder.AddXmlFile(filePath, optional: false, reloadOnChange: true);
                    break;
                // Other extensions are ignored; AddConfigurationDir only passes .json and .xml
                // files.
                default:
                    break;
            }

            return filePath;
        }
    }
}

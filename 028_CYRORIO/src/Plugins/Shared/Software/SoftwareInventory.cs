/*
 * Builds the machine's installed-software inventory from the Windows Uninstall registry trees,
 * with a separate per-user view taken from each loaded user hive. It also uninstalls a product by
 * finding its registry key and handing it to the first uninstaller strategy in a fixed list that
 * accepts it. After a reported success it polls until that key disappears. Two agents are
 * special-cased: the agent's own product ID is never uninstalled here, and a third-party agent
 * found by its service executable is added to the list but refused for uninstall. Winget install,
 * update, search and detail requests take a delimited ID list and process the IDs one at a time on
 * the thread pool, sharing one static lock object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Win32;
using CYRORIO.Plugin.Base.Wrappers;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Threading;
using CYRORIO.Plugin.Software.WinGet;
using SoftwareInfo = CYRORIO.Stat.Models.Entities.SoftwareInfo;
using CanUninstall = CYRORIO.Stat.Models.Entities.CanUninstall;

namespace CYRORIO.Plugins.Shared.Software
{
    /// <summary>
    /// Apart from the injected logger, the class holds no instance state; the uninstaller list,
    /// registry paths and lock object are static and shared by every instance.
    /// </summary>
    public class SoftwareInventory : ISoftwareInventory
    {
        /// <summary>
        /// Two entries are equal when name, version and vendor all match, ignoring case. The hash
        /// uses only the name, so entries that differ only by version or vendor land in the same
        /// bucket and are then separated by Equals.
        /// </summary>
        internal class SoftwareInfoEqualityComparer : IEqualityComparer<SoftwareInfo>
        {
            public bool Equals([AllowNull] SoftwareInfo x, [AllowNull] SoftwareInfo y)
            {
                if (x == null && y == null)
                    return true;

                if (x == null || y == null)
                    return false;

                return StringComparer.OrdinalIgnoreCase.Equals(x.Name, y.Name) &&
                    StringComparer.OrdinalIgnoreCase.Equals(x.Version, y.Version) &&
                    StringComparer.OrdinalIgnoreCase.Equals(x.Vendor, y.Vendor);
            }

            public int GetHashCode([DisallowNull] SoftwareInfo obj)
            {
                // A null name hashes to 0, which keeps this consistent with Equals, where two null
                // names compare equal.
                return obj.Name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Name);
            }

            /// <summary>
            /// This shared instance is used by Distinct in GetInstalledSoftwareListPerMachine.
            /// </summary>
            public static IEqualityComparer<SoftwareInfo> Instance = new SoftwareInfoEqualityComparer();
        }

        private readonly LoggerWrapper _logger;

        /// <summary>
        /// IsProductCyrorioAgent compares this constant against the product ID, not the display
        /// name.
        /// </summary>
        private const string CYRORIOAgentProductName = "CYRORIO Agent";


        //Constants for UninstallProductResult ErrorMessages
        internal const string PRODUCT_NAME_PLACEHOLDER = "The software";
        internal const string CANNOT_UNINSTALL_ERROR = "Silent uninstall is not supported.\nConnect directly to the computer and remove it from Control Panel.";
        internal const string CYRORIO_SELF_UNINSTALL_ERROR = "SYLERIO CYRORIO can not be uninstalled this way.\nPlease uninstall CYRORIO from the gear icon -> Uninstall Applications from Remote Management.";
        internal const string DEEPINST_UNINSTALL_ERROR = "Deep Instinct Agent can not be uninstalled this way.\nPlease uninstall Deep Instinct Agent from the gear icon -> Uninstall Applications from Remote Management.";
        internal const string PERUSER_UNINSTALL_ERROR = "Not supported, application installed under user {0}";
        /// <summary>
        /// {0} is filled with the product name or PRODUCT_NAME_PLACEHOLDER; in UNINSTALL_ERROR, {1}
        /// receives the uninstaller's exit code.
        /// </summary>
        internal const string UNINSTALL_SUCCESS = "{0} was successfully uninstalled.";
        internal const string UNINSTALL_ERROR = "{0} could not be uninstalled.\nUninstall returned error code: {1}";
        internal const string PRODUCT_NOT_FOUND = "{0} does not exist or has already been uninstalled.";

        /// <summary>
        /// Creates a <see cref="UninstallProductResult" /> based on error code from uninstaller
        /// </summary>
        /// <param name="productName">Product Name to display in <see cref="UninstallProductResult.ErrorMessage"/></param>
        /// <param name="actual">Error Code from Uninstaller</param>
        /// <param name="successErrorCodes">Error Codes to treather as 'success'</param>
        /// <returns><see cref="UninstallProductResult"/></returns>
        internal static UninstallProductResult CreateUninstallationResultFromErrorCode(string productName, int actual, params int[] successErrorCodes)
        {
            // A null successErrorCodes, or a params call with no codes, gives false. For example,
            // codes {0} with actual 5 gives a failure message ending in "error code: 5".
            var isSuccess = successErrorCodes?.Contains(actual) ?? false;
            // A null, empty or whitespace name is replaced so that the formatted message never
            // starts with a blank subject.
            productName = string.IsNullOrWhiteSpace(productName) ? PRODUCT_NAME_PLACEHOLDER : productName;

            return new UninstallProductResult
            {
                IsCompletedSuccessfully = isSuccess,
                ErrorMessage = isSuccess ? string.Format(UNINSTALL_SUCCESS, productName)
                : string.Format(UNINSTALL_ERROR, productName, actual)
            };
        }

        /// <summary>
        /// Usually this error means product exists but the uninstaller were not found to uninstall it silently
        /// </summary>
        internal static UninstallProductResult Create_CannotUninstall_UninstallationResult(string productName)
        {
            // The message is the fixed CANNOT_UNINSTALL_ERROR text, since the format string has no
            // placeholders.
            return new UninstallProductResult
            {
                IsCompletedSuccessfully = false,
                ErrorMessage = string.Format(CANNOT_UNINSTALL_ERROR)
            };
        }

        /// <summary>
        /// Usually this error means product doesn't exist in the registry
        /// </summary>
        internal static UninstallProductResult Create_ProductNotFound_UninstallationResult(string productName)
        {
            return new UninstallProductResult
            {
                IsCompletedSuccessfully = false,
                ErrorMessage = string.Format(PRODUCT_NOT_FOUND, productName)
            };
        }

        internal static UninstallProductResult Create_CannotSelfUninstall_UninstallationResult()
        {
            return new UninstallProductResult
            {
                IsCompletedSuccessfully = false,
                ErrorMessage = CYRORIO_SELF_UNINSTALL_ERROR
            };
        }



        /// <summary>
        /// These are the native and the WOW-redirected 32-bit uninstall trees. They are searched in
        /// this order, so a product registered in both is found first under the native path.
        /// </summary>
        public static readonly string[] SoftwareRegistryPaths = new string[] {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        };
        public static readonly string UserDataRegistryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData";


        /// <summary>
        /// The order is significant: listing, uninstalling and CanUninstallProductAsync all stop at
        /// the first strategy in this array that accepts a product key.
        /// </summary>
        private static readonly IProductUninstaller[] wellKnownInstallers = new IProductUninstaller[]
        {
            new MsiUninstaller(),
            new InnoSetupUninstaller(),
            new QuietUninstallString(),
            new NsisUninstaller(),
            new InstallShieldUninstaller(),
            new CustomUninstaller()
        };

        public SoftwareInventory(LoggerWrapper logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Finds a registry key for product based on productId
        /// if not found, tries to find product based on productName
        /// </summary>
        /// <param name="productID">Guid or custom ID</param>
        /// <param name="productName">Used to search in registry if there is no product in registry by its ID</param>
        /// <returns></returns>
        private static IEnumerable<RegistryKey> EnumerateProductRegistryKey(string productID, string productName)
        {
            // When a name is given, the key must also have a DisplayName equal to it, compared
            // ignoring case under the current culture. Take(1) limits the result to one key, with
            // the native path checked before the 32-bit one.
            var registry = !string.IsNullOrEmpty(productName)
                ? (from rootPath in SoftwareRegistryPaths
                   from productKey in Registry.LocalMachine.OpenSubKey(rootPath + @"\" + productID).Use().Where(x => x != null)
                   where StringComparer.CurrentCultureIgnoreCase.Equals(productKey.GetValue("DisplayName")?.ToString(), productName)
                   select productKey).Take(1)
                : (from rootPath in SoftwareRegistryPaths
                   from productKey in Registry.LocalMachine.OpenSubKey(rootPath + @"\" + productID).Use().Where(x => x != null)
                   select productKey).Take(1);

            // The ternary always produces a query, so the result is never null. Count() runs the
            // deferred query, and if it finds nothing, every subkey of HKEY_USERS is searched the
            // same way.
            if (registry == null || registry.Count() <= 0)
            {
                foreach (string userKey in Registry.Users.GetSubKeyNames())
                {
                    // The path here is relative to HKEY_USERS, in the form
                    // "{sid}\SOFTWARE\...\Uninstall\{productID}".
                    registry = !string.IsNullOrEmpty(productName)
                        ? (from rootPath in SoftwareRegistryPaths
                           from productKey in Registry.Users.OpenSubKey($@"{userKey}\{rootPath}\{productID}").Use().Where(x => x != null)
                           where StringComparer.CurrentCultureIgnoreCase.Equals(productKey.GetValue("DisplayName")?.ToString(), productName)
                           select productKey).Take(1)
                    : (from rootPath in SoftwareRegistryPaths
                       from productKey in Registry.Users.OpenSubKey($@"{userKey}\{rootPath}\{productID}").Use().Where(x => x != null)
                       select productKey).Take(1);

                    // The loop stops at the first user hive with a match. If no hive matches, the
                    // last hive's empty query is kept, so callers enumerate nothing.
                    if (registry != null && registry.Count() > 0)
                        break;
                }
            }

            // The returned sequence is still deferred, so each enumeration by a caller opens the
            // registry keys again.
            return registry;
        }

        private static bool IsProductCyrorioAgent(string productID)
        {
            bool isProductCyrorio = StringComparer.OrdinalIgnoreCase.Equals(productID, CYRORIOAgentProductName);

            return isProductCyrorio;
        }

        /// <summary>
        /// For the agent's own product ID, the result is YesWithoutConfirmation without asking any
        /// strategy. Otherwise the first non-zero answer wins, and when every strategy answers 0,
        /// FirstOrDefault returns the enum's zero value. This path passes true as the second
        /// argument to CanUninstall.
        /// </summary>
        internal static CanUninstall GetCanUninstallStringFast(string productID, RegistryKey registryKey, CancellationToken ct)
        {
            bool isProductCyrorio = IsProductCyrorioAgent(productID);
            if (isProductCyrorio)
            {
                return CanUninstall.YesWithoutConfirmation;
            }
            else
            {
                var result = from x in wellKnownInstallers
                             let canUninstall = x.CanUninstall(registryKey, true, ct)
                             where canUninstall != 0
                             select canUninstall;
                return result.FirstOrDefault();
            }
        }

        private string TryResolveUserSID(string SID)
        {
            try
            {
                // The SID is turned into the account's readable DOMAIN\name form. An ill-formed
                // SID or an unmapped account throws, and the catch then returns the raw SID string
                // unchanged.
                return new SecurityIdentifier(SID).Translate(typeof(NTAccount)).ToString();
            }
            catch (Exception e)
            {
                _logger.LogDebug(e, "Cannot resolve SID:" + SID);
                return SID;
            }
        }

        /// <summary>
        /// Each product key under a user's Uninstall trees yields one entry carrying that user's
        /// name. Entries are then merged per product ID, filtered, sorted, and completed from the
        /// MSI user-data lookup.
        /// </summary>
        public async Task<IReadOnlyCollection<UsersSoftwareInfo>> GetInstalledSoftwareListPerUser(CancellationToken ct)
        {
            Registry.LocalMachine.OpenSubKey(UserDataRegistryPath).Use().ToArray();

            var result =
            (from usersKey in Registry.Users.Use().Where(x => x != null)
             from userID in usersKey.GetSubKeyNames().Where(x => !StringComparer.OrdinalIgnoreCase.Equals(x, ".DEFAULT"))
             let userNameLazy = new Lazy<string>(() => TryResolveUserSID(userID))
             from uninstallKey in SoftwareRegistryPaths.SelectMany(uninstallPath =>
             {
                 // A hive or subkey the process may not open raises SecurityException; that user
                 // is then skipped instead of failing the whole listing.
                 try
                 {
                     return usersKey.OpenSubKey(userID + @"\" + uninstallPath).Use().Where(x => x != null);
                 }
                 catch (System.Security.SecurityException)
                 {
                     return Enumerable.Empty<RegistryKey>();
                 }

             })
             from productID in uninstallKey.GetSubKeyNames()
             from productKey in uninstallKey.OpenSubKey(productID).Use().Where(x => x != null)
             select new UsersSoftwareInfo
             {
                 IdentifyingNumber = productID,
                 Name = productKey.GetValue("DisplayName")?.ToString(),
                 Vendor = productKey.GetValue("Publisher")?.ToString(),
                 Version = productKey.GetValue("DisplayVersion")?.ToString(),
                 Users = new string[] { userNameLazy.Value },
                 CanUninstall = CanUninstall.YesWithoutConfirmation // Set default value to allow uninstallation as we do not have the way how to repeat it for all users
             })
            .GroupBy(product => product.IdentifyingNumber, (_, group) =>
            {
                var first = group.First();
                first.Users = group.SelectMany(x => x.Users).ToArray();
                return first;
            })
            .Where(x => !string.IsNullOrWhiteSpace(x.Name))
            .OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

            var name2UID = ProductMSILookup();

            result.ForEach(pi =>
            {
                // The ILookup indexer returns an empty sequence for a missing key, so a product
                // without MSI user data gets an empty array instead of an exception.
                if (pi.Users == null || pi.Users.Length == 0)
                {
                    pi.Users = name2UID[pi.IdentifyingNumber].ToArray();
                }
            });

            return result;
        }

        /// <summary>
        /// Maps each product subkey name found under Installer\UserData\{sid}\Products to the
        /// resolved names of the users who have it.
        /// </summary>
        private ILookup<string, string> ProductMSILookup()
        {
            //https://stackoverflow.com/questions/657528/get-list-of-installed-programs-powershell

            Func<string, RegistryKey> registryFactory = (string path) =>
            {
                // On a 64-bit OS the 64-bit registry view is opened explicitly, so a 32-bit
                // process reads the native key instead of the redirected one.
                return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Default)
                    .OpenSubKey(path);
            };


            // S-1-5-18 is the well-known LocalSystem SID, and its entries are left out.
            var results = from sid in registryFactory("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData").Use().SelectMany(k => k.GetSubKeyNames()).Where(n => n != "S-1-5-18")
                          select new { userSID = sid, factory = registryFactory("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\" + sid + "\\Products") } into data
                          where data.factory != null
                          from product in data.factory.GetSubKeyNames()
                          select new { UserSID = data.userSID, Product = product };

            // One product can map to several users. Each pair is resolved separately, so a SID
            // that appears for many products is translated once per product.
            return results.ToLookup(l => l.Product, l => TryResolveUserSID(l.UserSID));
        }

        public async Task<IReadOnlyCollection<SoftwareInfo>> GetInstalledSoftwareListPerMachine(ExcludeProducts exclude, CancellationToken ct)
        {
            // The predicate keeps every ID unless critical-update exclusion is requested, and then
            // drops IDs that look like update entries.
            Func<string, bool> filterUpdates = (productID) =>
            {
                var excludeCriticalUpdates = exclude.HasFlag(ExcludeProducts.CriticalUpdate);
                // The pattern needs any one character, then "KB" and six or more digits at the
                // end. For example, "Pkg_KB5012345" matches and is excluded, while "KB12345" does
                // not match.
                return !excludeCriticalUpdates || !Regex.IsMatch(productID, ".KB\\d{6,}$");
            };

            var result = (from uninstallPath in SoftwareRegistryPaths
                          from uninstallKey in Registry.LocalMachine.OpenSubKey(uninstallPath).Use().Where(x => x != null)
                          from productID in uninstallKey.GetSubKeyNames().Where(filterUpdates)
                          from productKey in uninstallKey.OpenSubKey(productID).Use().Where(x => x != null).Where(productKey =>
                          {
                              // When this flag is set, keys whose SystemComponent value converts
                              // to the string "1" are hidden; a DWORD value of 1 converts to "1".
                              if (exclude.HasFlag(ExcludeProducts.SystemComponent))
                              {
                                  var systemComponent = productKey.GetValue("SystemComponent")?.ToString();

                                  if (systemComponent == "1")
                                      return false;
                              }
                              return true;
                          })
                          select new SoftwareInfo
                          {
                              IdentifyingNumber = productID,
                              Name = productKey.GetValue("DisplayName")?.ToString(),
                              Vendor = productKey.GetValue("Publisher")?.ToString(),
                              Version = productKey.GetValue("DisplayVersion")?.ToString(),
                              CanUninstall = GetCanUninstallStringFast(productID, productKey, ct)
                          })
                          .Where(x => !string.IsNullOrWhiteSpace(x.Name))
                          .Distinct(SoftwareInfoEqualityComparer.Instance)
                          .OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase)
                          .TakeWhile(c => !ct.IsCancellationRequested)
                          .ToList();

            // The detected agent is appended only to a non-empty list, after sorting and Distinct,
            // so it sits at the end and is not checked against existing entries.
            if (result != null && result.Count > 0)
            {
                var deepInstAgent = GetDeepInstAgentSoftwareInfo();

                if (deepInstAgent != null)
                {
                    result.Add(deepInstAgent);
                }
            }

            return result;
        }

        public async Task<IReadOnlyCollection<SoftwareInfo>> GetInstalledSoftwareList(ExcludeProducts exclude, CancellationToken ct)
        {
            //Custom MSI applications installed for user are not visible to all users, only to user who installed the application
            //This is why we return only Machine list
            var machineSW = await GetInstalledSoftwareListPerMachine(exclude, ct);
            // The user sequence is empty, so the union below only removes duplicates within the
            // machine list.
            var usersSW = Enumerable.Empty<SoftwareInfo>();

            // UnionBy keeps the first element for each (IdentifyingNumber, Name) pair. Two machine
            // entries with the same ID and name but different versions, which Distinct kept apart,
            // collapse here to the earlier one.
            var list = machineSW.UnionBy(
                usersSW.Select(x => new SoftwareInfo
                {
                    Name = x.Name,
                    Version = x.Version,
                    Vendor = x.Vendor,
                    CanUninstall = CanUninstall.YesWithoutConfirmation, // Allow global uninstall because per user products have default value CanUninstall.YesWithoutConfirmation
                    IdentifyingNumber = x.IdentifyingNumber
                }),
                x => (x.IdentifyingNumber, x.Name)).ToList();

            return list;
        }

        /// <summary>
        /// The product is refused at once if it is the detected third-party agent. Otherwise its
        /// registry key path is captured before uninstalling, so the key's removal can be confirmed
        /// afterwards.
        /// </summary>
        public async Task<UninstallProductResult> UninstallProductAsync(string productID, string productName, IProgress<string> progress, TimeSpan timeout, CancellationToken ct)
        {
            var deepInstAgent = GetDeepInstAgentSoftwareInfo();
            // The match needs both the ID and the name to equal the detected agent's values
            // exactly, which is a case-sensitive comparison.
            if (deepInstAgent != null && deepInstAgent.IdentifyingNumber == productID && deepInstAgent.Name == productName)
            {
                // DeepInstinct must not be able to uninstalled from another application
                return new UninstallProductResult
                {
                    IsCompletedSuccessfully = false,
                    ErrorMessage = DEEPINST_UNINSTALL_ERROR
                };
            }

            // Take(1) gives at most one key, so SingleOrDefault does not throw. The key's Name is
            // the full path starting with the hive name, which is the form Registry.GetValue
            // accepts.
            string regKeyPath = EnumerateProductRegistryKey(productID, productName).Select(x => x.Name).SingleOrDefault();

            var result = await UninstallProductAsyncImpl(productID, productName, progress, timeout, ct);

            // Polling happens only after a reported success for a product whose key was found
            // before the uninstall.
            if (result.IsCompletedSuccessfully && !string.IsNullOrEmpty(regKeyPath))
            {
                //Make sure that reg key no longer exists
                Stopwatch sw = Stopwatch.StartNew();
                while (sw.Elapsed <= TimeSpan.FromMinutes(3))
                {
                    // Registry.GetValue returns null when the key is missing, and the default
                    // value when the key exists but the named value does not. Since that value
                    // name is never expected to exist, null means the key is gone.
                    object value = Microsoft.Win32.Registry.GetValue(regKeyPath, "VALUE_NAME_THAT_SHOULD_NOT_EXIST", "DEFAULT_VALUE_IF_KEY_EXEST");
                    if (value == null)
                    {
                        return result;
                    }
                    // With a 3-second pause inside a 3-minute window, the key is checked roughly
                    // 60 times.
                    await Task.Delay(TimeSpan.FromSeconds(3));
                }

                // Reg key still exists after 3 min wait
                var errorMessageIfKeyStillExists = Create_CannotUninstall_UninstallationResult(PRODUCT_NAME_PLACEHOLDER);

                return errorMessageIfKeyStillExists;
            }

            return result;
        }

        /// <summary>
        /// The agent's own product ID is refused first. The product key is then handed to the first
        /// strategy that answers exactly CanUninstall.Yes.
        /// </summary>
        private static async Task<UninstallProductResult> UninstallProductAsyncImpl(string productID, string productName, IProgress<string> progress, TimeSpan timeout, CancellationToken ct)
        {
            if (IsProductCyrorioAgent(productID))
            {
                return Create_CannotSelfUninstall_UninstallationResult();
            }

            var isrProducActuallyExisted = false;
            // The sequence holds at most one key, and the loop body returns on that first key.
            var productRegistryKeys = EnumerateProductRegistryKey(productID, productName);

            foreach (var productKey in productRegistryKeys)
            {
                isrProducActuallyExisted = true;
                var productDisplayName = productKey.GetValue("DisplayName")?.ToString();

                foreach (var installer in wellKnownInstallers)
                {
                    // This path passes false as the second argument, and only an exact Yes is
                    // accepted; any other answer moves on to the next strategy.
                    if (installer.CanUninstall(productKey, false, ct) == CanUninstall.Yes)
                    {
                        return await installer.Uninstall(productKey, progress, timeout, ct);
                    }
                }

                // The key exists, but no strategy accepted it, so its display name is passed to
                // the cannot-uninstall result.
                return Create_CannotUninstall_UninstallationResult(productDisplayName);
            }

            if (isrProducActuallyExisted)
            {
                return Create_CannotUninstall_UninstallationResult(PRODUCT_NAME_PLACEHOLDER);
            }

            // No key was found under HKLM or under any user hive.
            return Create_ProductNotFound_UninstallationResult(productName);
        }

        /// <summary>
        /// Returns true only when some strategy answers exactly Yes for the product's key. The
        /// detected third-party agent and the agent's own product ID give false.
        /// </summary>
        public async Task<bool> CanUninstallProductAsync(string productID, string productName, CancellationToken ct)
        {
            var deepInstAgent = GetDeepInstAgentSoftwareInfo();
            if (deepInstAgent != null && deepInstAgent.IdentifyingNumber == productID && deepInstAgent.Name == productName)
            {
                return false;
            }

            var isProductCyrorio = IsProductCyrorioAgent(productID);

            if (!isProductCyrorio)
            {
                var productRegistryKeys = EnumerateProductRegistryKey(productID, productName);

                foreach (var productKey in productRegistryKeys)
                {
                    foreach (var installer in wellKnownInstallers)
                    {
                        if (installer.CanUninstall(productKey, false, ct) == CanUninstall.Yes)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private static CYRORIO.Stat.Models.Entities.SoftwareInfo GetDeepInstAgentSoftwareInfo()
        {
            // Current Deep Instinct Agent doesn't have reg key that helps us to know DeepInst is installed on machine
            // So we use this custom approach

            try
            {
                // The executable is looked for under the Program Files folder that Environment
                // reports for this process.
                string deepInstStaticServicepath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\DeepInstinct\DeepStaticService.exe";
                if (!File.Exists(deepInstStaticServicepath))
                {
                    return null;
                }
                // The entry is filled from the executable's version resource: its ProductName
                // becomes the identifying number, and its FileDescription becomes the display
                // name.
                System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(deepInstStaticServicepath);

                var info = new SoftwareInfo
                {
                    CanUninstall = CanUninstall.YesWithoutConfirmation,
                    IdentifyingNumber = fileVersionInfo.ProductName,
                    Name = fileVersionInfo.FileDescription,
                    Version = fileVersionInfo.ProductVersion,
                    Vendor = "DeepInstinct Ltd."
                };

                return info;
            }
            catch (Exception)
            {
                // Any failure while reading the file is treated as the agent not being present.
                return null;
            }
        }

        /// <summary>
        /// The shared body of install and update. Each delimited ID is run in turn, its output is
        /// added to one message, and the flags for overall success and reboot are set.
        /// </summary>
        public async Task<WingetProductResult> UpdateOrInstallSoftwareUsingWingetAsync(bool onlyUpdate, string commandData, IProgress<string> progress, TimeSpan timeout, CancellationToken ct)
        {
            string mode;
            var result = new WingetProductResult();

            result.IsRebootRequired = false;

            if (onlyUpdate)
            {
                mode = "update";
            }
            else
            {
                mode = "install";
            }

            progress.Report($"Winget started {mode} apps");
            _logger.LogInformation($"{commandData}");
            SoftwareWinGet wingetService;
            // The timeout becomes the per-process wait in milliseconds. Convert.ToInt32 throws
            // OverflowException for timeouts above int.MaxValue milliseconds, about 24.8 days.
            wingetService = new SoftwareWinGet { WaitForExitMs = Convert.ToInt32(timeout.TotalMilliseconds) };

            string resultMessage = string.Empty;
            bool success = true;

            // For example, "a.b, c.d;\r\ne.f" splits into "a.b", " c.d", "", "", " e.f"; trimming
            // and the empty check leave three IDs.
            string[] arrayWinGetIDs = commandData.Split('\r', '\n', ',', ';');

           
            foreach (var winGetID in arrayWinGetIDs)
            {
                string id = winGetID.Trim();

                if (!string.IsNullOrEmpty(id))
                {
                    // Each Task.Run is awaited before the next ID starts, so the IDs are processed
                    // one after another in input order.
                    await Task.Run(() =>
                   {
                       progress.Report("Starting " + mode + " " + id);
                       string stdOut, stdErr;
                       int exitCode = 0;
                       if (onlyUpdate)
                       {
                           // Update mode only upgrades what is already installed, while install
                           // mode installs or upgrades; both use the "winget" source.
                           exitCode = wingetService.UpgradeToLastVersion(id, "winget", out stdOut, out stdErr, ct);
                       }
                       else
                       {
                           exitCode = wingetService.InstallOrUpgradeToLastVersion(id, "winget", out stdOut, out stdErr, ct);
                       }

                       // Only this exit code changes a flag; other non-zero exit codes leave the
                       // success flag untouched.
                       if (exitCode == -1978334967) // UpgradeExitCode.REBOOT_REQUIRED_FOR_INSTALL)
                       {
                           result.IsRebootRequired = true;
                       }

                       string resultString = $"{id}{Environment.NewLine}{stdOut}";
                       // Any stderr output marks the whole run as failed, but the remaining IDs
                       // are still processed.
                       if (!string.IsNullOrEmpty(stdErr))
                       {
                           resultString += $"{Environment.NewLine}{stdErr}";
                           success = false;
                       }
                       resultString += $"{Environment.NewLine}====================================================================" + Environment.NewLine;

                       // lock takes a Monitor on the shared static object, which keeps each
                       // block's append and progress report together.
                       lock (MutWinget)
                       {
                           resultMessage += resultString;
                           progress.Report(resultString);
                       }
                   });
                }
            }

            // The message is every ID's output block in processing order, each ended by the
            // separator line.
            result.IsCompletedSuccessfully = success;
            result.Message = resultMessage;

            if (success)
            {
                progress.Report($"Winget {mode} completed");
            }
            else
            {
                progress.Report($"Winget {mode} completed with errors");
            }


            return result;
        }

        /// <summary>
        /// Updates Software using Winget. Accepts Winget ids separated by line end or commad or semicolon
        /// </summary>
        /// <param name="commandData">Semicolon, comma or line end separated winget ids</param>
        /// <param name="ct"></param>
        /// <returns></returns>
        public async Task<WingetProductResult> UpdateSoftwareUsingWingetAsync(string commandData, IProgress<string> progress, TimeSpan timeout, CancellationToken ct)
        {
            return await UpdateOrInstallSoftwareUsingWingetAsync(true, commandData, progress, timeout, ct);
        }

        /// <summary>
        /// Installs Software using Winget. Accepts Winget ids separated by line end or commad or semicolon
        /// </summary>
        /// <param name="commandData">Semicolon, comma or line end separated winget ids</param>
        /// <param name="progress"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        public async Task<WingetProductResult> InstallSoftwareUsingWingetAsync(string commandData, IProgress<string> progress, TimeSpan timeout, CancellationToken ct)
        {
            return await UpdateOrInstallSoftwareUsingWingetAsync(false, commandData, progress, timeout, ct);
        }

        /// <summary>
        /// The field is static, so every instance and every winget method uses the same lock
        /// object.
        /// </summary>
        private static Mutex MutWinget = new Mutex();

        /// <summary>
        /// Searches Software using Winget. Accepts Winget ids separated by line end or commad or semicolon
        /// </summary>
        /// <param name="commandData">Semicolon, comma or line end separated winget ids</param>
        /// <param name="ct"></param>
        /// <returns></returns>
        public async Task<WingetSearchResult> SearchSoftwareUsingWingetAsync(string commandData, IProgress<string> progress, TimeSpan timeout, CancellationToken ct)
        {
            // Each ID is looked up through the cached search in turn, and every non-null result is
            // collected whether or not it was found.
            var result = new WingetSearchResult();
            progress.Report("Winget search started");

            result.IsRebootRequired = false;
            _logger.LogInformation($"{commandData}");
            SoftwareWinGet wingetService;
            wingetService = new SoftwareWinGet { WaitForExitMs = Convert.ToInt32(timeout.TotalMilliseconds) };

            List<SoftwareWinGetSearchInfo> searchResult = new List<SoftwareWinGetSearchInfo>();

            string[] arrayWinGetIDs = commandData.Split('\r', '\n', ',', ';');

            foreach (var winGetID in arrayWinGetIDs)
            {
                string id = winGetID.Trim();

                if (!string.IsNullOrEmpty(id))
                {

                    await Task.Run(() =>
                   {
                       var serachRes = wingetService.SearchSoftwareWithCache(id, ct);
                       // A null search result is skipped: it is neither added nor logged.
                       if (serachRes!= null) 
                        {
                           lock (MutWinget)
                           {
                               searchResult.Add(serachRes);
                               if (serachRes.Found)
                               {
                                   _logger.LogInformation(serachRes.Name);

                               }
                               else
                               {
                                   _logger.LogInformation("Not found "+id);
                               }
                           }
                       }
                   });
                }
            }

            // The search is reported as successful even when some or all IDs were not found; the
            // Found flags in SearchResult carry that detail.
            result.IsCompletedSuccessfully = true;
            result.Message = $"Search completed";
            result.SearchResult = searchResult;

            progress.Report("Winget search completed");
            return result;
        }

        /// <summary>
        /// Shows winget details per id. Accepts Winget ids separated by line end or comma or semicolon
        /// </summary>
        public async Task<WingetDetailResult> DetailSoftwareUsingWingetAsync(string commandData, IProgress<string> progress, TimeSpan timeout, CancellationToken ct)
        {
            // Uses the same ID splitting as the other winget methods, fetching details from the
            // winget install source one ID at a time.
            progress.Report("Winget detail started");
            var wingetService = new SoftwareWinGet { WaitForExitMs = Convert.ToInt32(timeout.TotalMilliseconds) };
            var details = new List<SoftwareWinGetDetailInfo>();
            foreach (var id in commandData.Split('\r', '\n', ',', ';').Select(x => x.Trim()).Where(x => x.Length > 0))
            {
                details.Add(await Task.Run(() => wingetService.Detail(id, SoftwareWinGet.InstallSourceWinGet, ct)));
            }

            progress.Report("Winget detail completed");
            // The result is marked completed whatever the individual lookups returned.
            return new WingetDetailResult { IsCompletedSuccessfully = true, Message = "Detail completed", DetailResult = details };
        }
    }
}

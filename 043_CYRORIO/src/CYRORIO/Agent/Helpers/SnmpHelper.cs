/*
 * Polls SNMP devices at three levels of detail: GetDeviceOids returns raw variables, GetDeviceInfo
 * adds online, unauthorized and uptime flags, and GetDeviceState reads only sysUpTime for the
 * flags. Each poller first maps the JSON auth object to a v3 or non-v3 auth record via IsV3 on its
 * Version value. It then queries through NetworkAssistant, sending scalar OIDs one GET at a time
 * via DoSnmpGet. Failures are logged at debug or error level and rethrown only when throwException
 * is set. The info and state pollers also resolve the host to separate an unreachable device from
 * one that answered with an error.
 */
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using CYRORIO.Agent.Models.Commands.Snmp;
using CYRORIO.Utils.Helpers;
using CYRORIO.Utils.Network;
using CYRORIO.Utils.Network.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYRORIO.Agent.Helpers
{
    public static class SnmpHelper
    {
        /// <summary>JSON key of the SNMP version in a device's SnmpAuthData (036 SnmpAuthDataBase.Version).</summary>
        public const string VERSION_PROPERTY_NAME = "Version";

        /// <summary>
        /// Issues one GET per OID instead of a single request, so n OIDs cost n round trips, each
        /// with its own timeout. The first OID that throws aborts the loop, and the variables
        /// already read here are lost to the caller.
        /// </summary>
        static List<SnmpVariable> DoSnmpGet(string endpoint, SnmpAuthDataBase authData, string[] oids, int timeoutMs)
        {
            var result = new List<SnmpVariable>();
            foreach (var oid in oids)
            {
                result.AddRange(NetworkAssistant.SnmpGet(endpoint, authData, [oid], timeoutMs));
            }
            return result;
        }

        /// <summary>
        /// Walks through OIDs and retrieves Device Info
        /// </summary>
        /// <param name="endpoint">IP:PORT</param>
        /// <param name="authData"></param>
        /// <param name="oids">oids (optional)</param>
        /// <param name="allData">Also includes table data and other non scalar values</param>
        /// <param name="timeoutMs">Timeout in ms</param>
        /// <param name="debugLogLevel">Debug Log Level for Exceptions</param>
        /// <param name="throwException">determines whether the function will throw the exception</param>
        /// <param name="logger">logger</param>
        /// <returns></returns>
        public static SnmpVariable[] GetDeviceOids(string endpoint, JObject authData, string[] oids, bool allData, int timeoutMs, bool debugLogLevel, bool throwException, ILogger logger)
        {
            SnmpAuthDataBase snmpAuthData;
            // The Version key is required: if it is missing, the indexer yields null and ToString
            // throws NullReferenceException. This runs before the try block, so that exception
            // escapes even when throwException is false.
            if (IsV3(authData[nameof(SnmpAuthDataBase.Version)]!.ToString()))
            {
                snmpAuthData = authData.ToObject<SnmpV3AuthData>();
            }
            else
            {
                snmpAuthData = authData.ToObject<SnmpAuthData>();
            }

            var result = new List<SnmpVariable>();
            try
            {
                if (allData)
                {
                    // With allData the oids argument is ignored and a walk with no start OID is
                    // requested.
                    result.AddRange(NetworkAssistant.SnmpWalk(endpoint, snmpAuthData, null, WalkMode.WithinSubtree, timeoutMs));
                }
                else
                {
                    oids ??= [];
                    // sysUpTime is always appended, and Union also drops duplicate OIDs, so ['a',
                    // 'a'] becomes ['a', sysUpTime].
                    oids = oids.Union([SnmpHelperPollingOids.SysUpTime]).ToArray();   // КРИТИЧНОЕ ДОПОЛНЕНИЕ!

                    // Entries without a trailing # are scalars read by GET, while entries ending
                    // in # are table roots walked in the loop below.
                    var toGet = oids.Where(o => !o.EndsWith("#")).ToArray();
                    if (toGet.Any())
                    {
                        result.AddRange(DoSnmpGet(endpoint, snmpAuthData, toGet, timeoutMs));
                    }

                    // oid ending on # is table
                    foreach (var oid in oids.Where(o => o.EndsWith("#")))
                    {
                        // This turns a table marker into a subtree prefix, for example
                        // '1.3.6.1.2.1.2.2#' into '1.3.6.1.2.1.2.2.', because the dot is appended
                        // before the # is removed.
                        string oid2 = (oid + ".").Replace("#", "").TrimEnd('#');
                        result.AddRange(NetworkAssistant.SnmpWalk(endpoint, snmpAuthData, oid2, WalkMode.WithinSubtree, timeoutMs));
                    }
                }
            }
            catch (Exception ex) when (debugLogLevel)
            {
                logger.Debug($"SnmpHelper.GetDeviceInfo({endpoint}) Exception : {ex.Message}");
                // no additional logging since its a known weak polling place
                if (throwException)
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                logger.Error($"SnmpHelper.GetDeviceInfo({endpoint}) Exception : {ex.Message}", default, null, true);
                if (throwException)
                {
                    throw;
                }
            }

            // After a swallowed failure this holds only what completed before it, such as the GET
            // results when a later table walk fails, or nothing at all.
            return result.ToArray();
        }

        /// <summary>
        /// Walks through OIDs and retrieves Device Info
        /// </summary>
        /// <param name="snmpDeviceGuid"> snmpDeviceGuid </param>
        /// <param name="endpoint">IP:PORT</param>
        /// <param name="authData"></param>
        /// <param name="oids">oids (optional)</param>
        /// <param name="allData">Also includes table data and other non scalar values</param>
        /// <param name="timeoutMs">Timeout in ms</param>
        /// <param name="debugLogLevel">Debug Log Level for Exceptions</param>
        /// <param name="throwException">determines whether the function will throw the exception</param>
        /// <param name="logger">logger</param>
        /// <returns></returns>
        public static SnmpDeviceInfoData GetDeviceInfo(Guid snmpDeviceGuid, string endpoint, JObject authData, string[] oids, bool allData, int timeoutMs, bool debugLogLevel, bool throwException, ILogger logger)
        {
            SnmpAuthDataBase snmpAuthData;
            if (IsV3(authData[nameof(SnmpAuthDataBase.Version)]!.ToString()))
            {
                snmpAuthData = authData.ToObject<SnmpV3AuthData>();
            }
            else
            {
                snmpAuthData = authData.ToObject<SnmpAuthData>();
            }

            var online = false;
            var unauthorized =  false;
            var uptime = string.Empty;

            var result = new List<SnmpVariable>();
            try
            {
                // sysUpTime
                if (allData)
                {
                    result.AddRange(NetworkAssistant.SnmpWalk(endpoint, snmpAuthData, null, WalkMode.WithinSubtree, timeoutMs));
                }
                else
                {
                    oids ??= [];
                    // Entries ending in # are not walked here, so every OID, table markers
                    // included, goes to DoSnmpGet as a plain GET.
                    oids = oids.Union([SnmpHelperPollingOids.SysUpTime]).ToArray();     // КРИТИЧНОЕ ДОПОЛНЕНИЕ!
                    
                    result.AddRange(DoSnmpGet(endpoint, snmpAuthData, oids, timeoutMs));
                }

                // This line is reached only when every request returned without throwing.
                online = true;  // 200 OK

                var UpTimeVar = result.FirstOrDefault(v => v.Id == SnmpHelperPollingOids.SysUpTime);
                // Uptime is filled only when sysUpTime is present and non-empty, and its Data must
                // parse as a TimeSpan, for example '1.02:03:04' stays '1.02:03:04'. A parse
                // failure throws into the catch below, which recomputes Online from the lookup and
                // sets Unauthorized when the host resolves.
                if (!string.IsNullOrEmpty(UpTimeVar?.Data))
                {
                    uptime = $"{TimeSpan.Parse(UpTimeVar.Data)}";
                }
            }
            catch (Exception ex) when (debugLogLevel)
            {
                logger.Debug($"SnmpHelper.GetDeviceInfo({endpoint}) Exception : {ex.Message}");
                // no additional logging since its a known weak polling place
                online = NetworkAssistant.Lookup(endpoint.Split(':')[0]) is not null;
                if (online)
                {
                    unauthorized = true;
                }
                if (throwException)
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                logger.Error($"SnmpHelper.GetDeviceInfo({endpoint}) Exception : {ex.Message}", default, null, true);
                online = NetworkAssistant.Lookup(endpoint.Split(':')[0]) is not null;
                if (online)
                {
                    unauthorized = true;
                }
                if (throwException)
                {
                    throw;
                }
            }

            // This is also returned after a swallowed failure, then with an empty Uptime and
            // whatever variables were read before it.
            return new SnmpDeviceInfoData
            {
                SnmpDeviceGuid = snmpDeviceGuid,
                Endpoint = endpoint,
                Online = online,
                Unauthorized = unauthorized,
                Uptime = uptime,
                Variables = result.ToArray()
            };
        }
        public static SnmpDeviceStateData GetDeviceState(Guid snmpDeviceGuid, string endpoint, JObject authData, int timeoutMs, bool debugLogLevel, bool throwException, ILogger logger)
        {
            SnmpAuthDataBase snmpAuthData;
            if (IsV3(authData[nameof(SnmpAuthDataBase.Version)]!.ToString()))
            {
                snmpAuthData = authData.ToObject<SnmpV3AuthData>();
            }
            else
            {
                snmpAuthData = authData.ToObject<SnmpAuthData>();
            }

            var online = false;
            var unauthorized = false;
            var uptime = string.Empty;

            var result = new List<SnmpVariable>();
            try
            {
                // sysUpTime
                {
                    // Only sysUpTime is requested, so this poll is a single GET.
                    string[] oids = [SnmpHelperPollingOids.SysUpTime];

                    result.AddRange(DoSnmpGet(endpoint, snmpAuthData, oids, timeoutMs));
                }

                online = true;  // 200 OK

                var UpTimeVar = result.FirstOrDefault(v => v.Id == SnmpHelperPollingOids.SysUpTime);
                if (!string.IsNullOrEmpty(UpTimeVar?.Data))
                {
                    uptime = $"{TimeSpan.Parse(UpTimeVar.Data)}";
                }
            }
            catch (Exception ex) when (debugLogLevel)
            {
                logger.Debug($"SnmpHelper.GetDeviceInfo({endpoint}) Exception : {ex.Message}");
                // no additional logging since its a known weak polling place
                online = NetworkAssistant.Lookup(endpoint.Split(':')[0]) is not null;
                if (online)
                {
                    unauthorized = true;
                }
                if (throwException)
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                logger.Error($"SnmpHelper.GetDeviceInfo({endpoint}) Exception : {ex.Message}", default, null, true);
                online = NetworkAssistant.Lookup(endpoint.Split(':')[0]) is not null;
                if (online)
                {
                    unauthorized = true;
                }
                if (throwException)
                {
                    throw;
                }
            }

            // Carries the same flags as GetDeviceInfo but without the variable list.
            return new SnmpDeviceStateData
            {
                SnmpDeviceGuid = snmpDeviceGuid,
                Endpoint = endpoint,
                Online = online,
                Unauthorized = unauthorized,
                Uptime = uptime
            };
        }

        public static bool IsV3(string jsonVersion)
        {
            // Accepts the version as a number or, case-insensitively, as a VersionCode name. '3'
            // and 'v3' give true, '2' or 'V1' give false, and text that is neither also gives
            // false.
            var isInt = int.TryParse(jsonVersion, out int v);
            var isText = System.Enum.TryParse<VersionCode>(jsonVersion, true, out var enumVersion);

            return (isInt && v == 3) || (isText && enumVersion == VersionCode.V3);
        }
    }
}

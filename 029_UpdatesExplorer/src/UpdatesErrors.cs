/*
 * Maps update error codes to readable English messages. The constructor calls Init, which appends
 * the whole code table to Descriptors through Registration, so a new instance is ready for lookups
 * at once. Replace scans that list in registration order and returns the message of the first
 * entry whose code text appears anywhere in the given error text, or the text unchanged when none
 * does. Because the first hit ends the scan, list order decides the result whenever an error text
 * holds more than one registered code.
 */
using System.Collections.Generic;
namespace UpdatesExplorer
{
    public class UpdatesErrors
    {

        /// <summary>
        /// Lookup table of code, name and message entries, searched front to back by Replace. It is
        /// public and mutable, so entries added later by callers land after the built-in table and
        /// lose to it on any text both would match.
        /// </summary>
        public List<UpdateErrorDescription> Descriptors = new List<UpdateErrorDescription>();
        /// <summary>
        /// Fills the table at construction, so Replace works on a fresh instance without further
        /// setup.
        /// </summary>
        public UpdatesErrors()
        {
            Init();
        }
        /// <summary>
        /// Turns raw error text into a message by substring search rather than by parsing out a
        /// code, so the code may sit anywhere in the text, for example inside an exception message.
        /// With no match the input comes back as is, so callers can always display the result.
        /// </summary>
        public string Replace(string errorText)
        {
            // Default result when no entry matches. An empty string also ends up here, since it
            // contains none of the registered codes.
            string result = errorText;
            // Linear scan over every entry for each call, in the order Registration appended them.
            foreach (UpdateErrorDescription Descriptor in Descriptors)
            {
                // Ordinal, case-insensitive match, so "0x80072efe" finds the same entry as
                // "0x80072EFE". A null errorText throws NullReferenceException here. There is no
                // boundary check around the match, so a longer hex run that begins with a
                // registered code also matches.
                if (errorText.Contains(Descriptor.Number, System.StringComparison.OrdinalIgnoreCase))
                {
                    // The entry's Description, converted with ToString, replaces the whole input
                    // text, not just the matched code.
                    result = Descriptor.Description.ToString();
                    // Stops at the first match, so list order is the tie-breaker. For "0x80240022
                    // after 0x80072EFE", the server-unavailable entry is registered first and
                    // wins, even though the other code comes first in the text.
                    break;
                }
            }

            // Either the untouched input or the message of the first matching entry.
            return result;
        }
        /// <summary>
        /// Appends one entry without checking for an existing number. If two entries share a
        /// number, the earlier one is always the one Replace returns.
        /// </summary>
        public void Registration(string shortName, string number, string description)
        {
            Descriptors.Add(new UpdateErrorDescription()
            {
                Name = shortName,
                Number = number,
                Description = description
            });
        }
        /// <summary>
        /// Registers the built-in code table. It is public and does not clear Descriptors, so
        /// calling it again appends a second copy of every entry. Lookups still return the first
        /// copies, but each later scan gets longer.
        /// </summary>
        public void Init()
        {
            // Registered first, so this connection-failure message takes priority over every other
            // entry when an error text mentions several codes.
            Registration("WU_SERVER_UNAVAILABLE", "0x80072EFE", "Server is unavailable or connection is lost");

            // Codes with the high bit clear (0x0024…) are success or informational results, not
            // failures. They are translated the same way as the errors below.
            Registration("WU_S_SERVICE_STOP", "0x00240001", "WUA was stopped successfully.");

            Registration("WU_S_SELFUPDATE", "0x00240002", "WUA updated itself.");

            Registration("WU_S_UPDATE_ERROR", "0x00240003", "The operation completed successfully but errors occurred applying the updates.");

            Registration("WU_S_MARKED_FOR_DISCONNECT", "0x00240004", "A callback was marked to be disconnected later because the request to disconnect the operation came while a callback was executing.");

            Registration("WU_S_REBOOT_REQUIRED", "0x00240005", "The system must be restarted to complete installation of the update.");

            Registration("WU_S_ALREADY_INSTALLED", "0x00240006", "The update to be installed is already installed on the system.");

            Registration("WU_S_ALREADY_UNINSTALLED", "0x00240007", "The update to be removed is not installed on the system.");

            Registration("WU_S_ALREADY_DOWNLOADED", "0x00240008", "The update to be downloaded has already been downloaded.");

            // The 0x00242015 code lies outside the 0x00240001 to 0x00240008 run above it, but
            // lookup is by text, so its position in the list has no effect on matching.
            Registration("WU_S_UH_INSTALLSTILLPENDING", "0x00242015", "The installation operation for the update is still in progress.");

            // Failure codes with the 0x8024 prefix start here. The order mostly follows the
            // numeric value, which only matters if an error text contains several of them.
            Registration("WU_E_NO_SERVICE", "0x80240001", "WUA was unable to provide the service.");
            Registration("WU_E_MAX_CAPACITY_REACHED", "0x80240002", "The maximum capacity of the service was exceeded.");

            Registration("WU_E_UNKNOWN_ID", "0x80240003", "WUA cannot find an ID.");

            Registration("WU_E_NOT_INITIALIZED", "0x80240004", "The object could not be initialized.");

            Registration("WU_E_RANGEOVERLAP", "0x80240005", "The update handler requested a byte range overlapping a previously requested range.");

            // The message text shows the upper limit on byte ranges as 2³¹ − 1, which is
            // 2,147,483,647.
            Registration("WU_E_TOOMANYRANGES", "0x80240006", "The requested number of byte ranges exceeds the maximum number(2³¹ -1).");

            Registration("WU_E_INVALIDINDEX", "0x80240007", "The index to a collection was invalid.");

            Registration("WU_E_ITEMNOTFOUND", "0x80240008", "The key for the item queried could not be found.");

            Registration("WU_E_OPERATIONINPROGRESS", "0x80240009", "Another conflicting operation was in progress.Some operations such as installation cannot be performed twice simultaneously.");

            Registration("WU_E_COULDNOTCANCEL", "0x8024000A", "Cancellation of the operation was not allowed.");

            Registration("WU_E_CALL_CANCELLED", "0x8024000B", "Operation was cancelled.");

            Registration("WU_E_NOOP", "0x8024000C", "No operation was required.");

            Registration("WU_E_XML_MISSINGDATA", "0x8024000D", "WUA could not find required information in the update's XML data.");

            Registration("WU_E_XML_INVALID", "0x8024000E", "WUA found invalid information in the update's XML data.");

            Registration("WU_E_CYCLE_DETECTED", "0x8024000F", "Circular update relationships were detected in the metadata.");

            Registration("WU_E_TOO_DEEP_RELATION", "0x80240010", "Update relationships too deep to evaluate were evaluated.");

            Registration("WU_E_INVALID_RELATIONSHIP", "0x80240011", "An invalid update relationship was detected.");

            Registration("WU_E_REG_VALUE_INVALID", "0x80240012", "An invalid registry value was read.");

            Registration("WU_E_DUPLICATE_ITEM", "0x80240013", "Operation tried to add a duplicate item to a list.");

            Registration("WU_E_INVALID_INSTALL_REQUESTED", "0x80240014", "Updates that are requested for install are not installable by the caller.");

            Registration("WU_E_INSTALL_NOT_ALLOWED", "0x80240016", "Operation tried to install while another installation was in progress or the system was pending a mandatory restart.");

            Registration("WU_E_NOT_APPLICABLE", "0x80240017", "Operation was not performed because there are no applicable updates.");

            Registration("WU_E_NO_USERTOKEN", "0x80240018", "Operation failed because a required user token is missing.");

            Registration("WU_E_EXCLUSIVE_INSTALL_CONFLICT", "0x80240019", "An exclusive update can't be installed with other updates at the same time.");

            Registration("WU_E_POLICY_NOT_SET", "0x8024001A", "A policy value was not set.");

            Registration("WU_E_SELFUPDATE_IN_PROGRESS", "0x8024001B", "The operation could not be performed because the Windows Update Agent is self - updating.");

            Registration("WU_E_INVALID_UPDATE", "0x8024001D", "An update contains invalid metadata.");

            Registration("WU_E_SERVICE_STOP", "0x8024001E", "Operation did not complete because the service or system was being shut down.");

            Registration("WU_E_NO_CONNECTION", "0x8024001F", "Operation did not complete because the network connection was unavailable.");

            Registration("WU_E_NO_Interactive_USER", "0x80240020", "Operation did not complete because there is no logged - on Interactive user.");

            Registration("WU_E_TIME_OUT", "0x80240021", "Operation did not complete because it timed out.");

            Registration("WU_E_ALL_UPDATES_FAILED", "0x80240022", "Operation failed for all the updates.");

            Registration("WU_E_EULAS_DECLINED", "0x80240023", "The license terms for all updates were declined.");

            Registration("WU_E_NO_UPDATE", "0x80240024", "There are no updates.");

            Registration("WU_E_USER_ACCESS_DISABLED", "0x80240025", "Group Policy settings prevented access to Windows Update.");

            Registration("WU_E_INVALID_UPDATE_TYPE", "0x80240026", "The type of update is invalid.");

            Registration("WU_E_URL_TOO_LONG", "0x80240027", "The URL exceeded the maximum length.");

            Registration("WU_E_UNINSTALL_NOT_ALLOWED", "0x80240028", "The update could not be uninstalled because the request did not originate from a Windows Server Update Services(WSUS) server.");

            Registration("WU_E_INVALID_PRODUCT_LICENSE", "0x80240029", "Search may have missed some updates before there is an unlicensed application on the system.");

            Registration("WU_E_MISSING_HANDLER", "0x8024002A", "A component required to detect applicable updates was missing.");

            Registration("WU_E_LEGACYSERVER", "0x8024002B", "An operation did not complete because it requires a newer version of server.");
            Registration("WU_E_BIN_SOURCE_ABSENT", "0x8024002C", "A delta - compressed update could not be installed because it required the source.");
            Registration("WU_E_SOURCE_ABSENT", "0x8024002D", "A full - file update could not be installed because it required the source.");
            Registration("WU_E_WU_DISABLED", "0x8024002E", "Access to an unmanaged server is not allowed.");
            Registration("WU_E_CALL_CANCELLED_BY_POLICY", "0x8024002F", "Operation did not complete because the DisableWindowsUpdateAccess policy was set in the registry.");

            Registration("WU_E_INVALID_PROXY_SERVER", "0x80240030", "The format of the proxy list was invalid.");

            Registration("WU_E_INVALID_FILE", "0x80240031", "The file is in the wrong format.");

            Registration("WU_E_INVALID_CRITERIA", "0x80240032", "The search criteria string was invalid.");

            Registration("WU_E_EULA_UNAVAILABLE", "0x80240033", "License terms could not be downloaded.");

            Registration("WU_E_DOWNLOAD_FAILED", "0x80240034", "Update failed to download.");

            Registration("WU_E_UPDATE_NOT_PROCESSED", "0x80240035", "The update was not processed.");

            Registration("WU_E_INVALID_OPERATION", "0x80240036", "The object's current state did not allow the operation.");

            Registration("WU_E_NOT_SUPPORTED", "0x80240037", "The functionality for the operation is not supported.");

            Registration("WU_E_TOO_MANY_RESYNC", "0x80240039", "Agent is asked by server to resync too many times.");

            Registration("WU_E_NO_SERVER_CORE_SUPPORT", "0x80240040", "The WUA API method does not run on the server core installation.");

            Registration("WU_E_SYSPREP_IN_PROGRESS", "0x80240041", "Service is not available while sysprep is running.");

            Registration("WU_E_UNKNOWN_SERVICE", "0x80240042", "The update service is no longer registered with automatic updates.");

            Registration("WU_E_NO_UI_SUPPORT", "0x80240043", "No support for the WUA user interface.");

            Registration("WU_E_PER_MACHINE_UPDATE_ACCESS_DENIED", "0x80240044", "Only administrators can perform this operation on per-computer updates.");

            Registration("WU_E_UNSUPPORTED_SEARCHSCOPE", "0x80240045", "A search was attempted with a scope that is not currently supported for this type of search.");

            Registration("WU_E_BAD_FILE_URL", "0x80240046", "The URL does not point to a file.");

            Registration("WU_E_NOTSUPPORTED", "0x80240047", "The operation requested is not supported.");

            Registration("WU_E_INVALID_NOTIFICATION_INFO", "0x80240048", "The featured update notification info returned by the server is invalid.");

            Registration("WU_E_OUTOFRANGE", "0x80240049", "The data is out of range.");

            Registration("WU_E_SETUP_IN_PROGRESS", "0x8024004A", "WUA operations are not available while operating system setup is running.");

            // This catch-all code is registered between specific ones. Matching compares exact
            // code text, so it is chosen only when 0x80240FFF itself appears, never as a fallback
            // for unknown codes. Unknown codes fall through to the unchanged input instead.
            Registration("WU_E_UNEXPECTED", "0x80240FFF", "An operation failed due to reasons not covered by another error code.");

            // Listed out of numeric order, after 0x80240FFF. Since each registered code is ten
            // characters, this only matters for an error text that contains both this code and one
            // registered earlier.
            Registration("WU_E_WINHTTP_INVALID_FILE", "0x80240038", "The downloaded file has an unexpected content type.");

            // Codes from 0x80244016 onward mirror HTTP status results, with the matching HTTP
            // status number given inside each message rather than in the code.
            Registration("WU_E_PT_HTTP_STATUS_BAD_REQUEST", "0x80244016", "Same as HTTP status 400 – The server could not process the request due to invalid syntax.");

            Registration("WU_E_PT_HTTP_STATUS_DENIED", "0x80244017", "Same as HTTP status 401 – The requested resource requires user authentication.");

            Registration("WU_E_PT_HTTP_STATUS_FORBIDDEN", "0x80244018", "Same as HTTP status 403 – Server understood the request, but declines to fulfill it.");

            Registration("WU_E_PT_HTTP_STATUS_NOT_FOUND", "0x80244019", "Same as HTTP status 404 – The server cannot find the requested URI (Uniform Resource Identifier).");

            Registration("WU_E_PT_HTTP_STATUS_BAD_METHOD", "0x8024401A", "Same as HTTP status 405 – The HTTP method is not allowed.");

            Registration("WU_E_PT_HTTP_STATUS_PROXY_AUTH_REQ", "0x8024401B", "Same as HTTP status 407 – Proxy authentication is required.");

            Registration("WU_E_PT_HTTP_STATUS_REQUEST_TIMEOUT", "0x8024401C", "Same as HTTP status 408 – The server timed out waiting for the request.");

            Registration("WU_E_PT_HTTP_STATUS_CONFLICT", "0x8024401D", "Same as HTTP status 409 – The request was not completed due to a conflict with the current state of the resource.");

            Registration("WU_E_PT_HTTP_STATUS_GONE", "0x8024401E", "Same as HTTP status 410 – Requested resource is no longer available at the server.");

            Registration("WU_E_PT_HTTP_STATUS_SERVER_ERROR", "0x8024401F", "Same as HTTP status 500 – An error internal to the server prevented fulfilling the request.");

            Registration("WU_E_PT_HTTP_STATUS_NOT_SUPPORTED", "0x80244020", "Same as HTTP status 501 – Server does not support the functionality required to fulfill the request.");

            Registration("WU_E_PT_HTTP_STATUS_BAD_GATEWAY", "0x80244021", "Same as HTTP status 502 – The server, while acting as a gateway or proxy, received an invalid response from the upstream server it accessed in attempting to fulfill the request.");

            Registration("WU_E_PT_HTTP_STATUS_SERVICE_UNAVAIL", "0x80244022", "Same as HTTP status 503 – The service is temporarily overloaded.");

            Registration("WU_E_PT_HTTP_STATUS_GATEWAY_TIMEOUT", "0x80244023", "Same as HTTP status 504 – The request was timed out waiting for a gateway.");

            Registration("WU_E_PT_HTTP_STATUS_VERSION_NOT_SUP", "0x80244024", "Same as HTTP status 505 – The server does not support the HTTP protocol version used for the request.");

            // Covers HTTP failures that have no specific entry above, but only when this exact
            // code appears in the text. A code not in the table still returns the raw input.
            Registration("WU_E_PT_HTTP_STATUS_NOT_MAPPED", "0x8024402B", "The request could not be completed and the reason did not correspond to any of the WU_E_PT_HTTP_* error codes.");

            // Last entry, so it loses to every other entry when an error text contains more than
            // one registered code.
            Registration("WU_E_PT_WINHTTP_NAME_NOT_RESOLVED", "0x8024402C", "Same as ERROR_WINHTTP_NAME_NOT_RESOLVED - The proxy server or target server name cannot be resolved.");
        }
    }
}

using Microsoft.Win32.SafeHandles;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace CYRORIO.Plugins.Shared.Software.WindowsIdentityHelper;

public static class WindowsIdentityHelper
{
    #region interop
    public enum LogonProvider
    {
        LOGON32_PROVIDER_DEFAULT = 0,
        LOGON32_PROVIDER_WINNT35 = 1,
        LOGON32_PROVIDER_WINNT40 = 2,
        LOGON32_PROVIDER_WINNT50 = 3
    }

    public enum LogonType
    {
        LOGON32_LOGON_INTERACTIVE = 2,
        LOGON32_LOGON_NETWORK = 3,
        LOGON32_LOGON_BATCH = 4,
        LOGON32_LOGON_SERVICE = 5,
        LOGON32_LOGON_UNLOCK = 7,
        LOGON32_LOGON_NETWORK_CLEARTEXT = 8,
        LOGON32_LOGON_NEW_CREDENTIALS = 9,
    }

    /// <summary>
    /// Calls the LogonUser function to log the user on and obtain an access token.
    /// </summary>
    /// <param name="userName">The name of the user to log on.</param>
    /// <param name="domainName">The name of the domain or server whose account database contains the userName account.</param>
    /// <param name="userPassword">The clear-text password for the userName account.</param>
    /// <param name="logonType">Specifies the type of logon operation to perform.</param>
    /// <returns>The access token of the logged on user.</returns>
    public static SafeAccessTokenHandle LogonUser(string userName, string userPassword, string? domainName, LogonType logonType = LogonType.LOGON32_LOGON_NEW_CREDENTIALS)
    {
        // The logon provider is always 0, the default provider, whatever the LogonProvider enum
        // holds.
        if (!LogonUser(userName, domainName, userPassword, (int)logonType, 0, out SafeAccessTokenHandle safeAccessTokenHandle))
        {
            // The parameterless Win32Exception picks up the error code saved by SetLastError on
            // the import.
            throw new Win32Exception();
        }

        return safeAccessTokenHandle;
    }

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool LogonUser(
        string userName,
        string? domainName,
        string userPassword,
        int logonType,
        int logonProvider,
        out SafeAccessTokenHandle token);
    #endregion

    public static IAsyncEnumerable<T> RunAsLoggedonUser<T>(
    this IAsyncEnumerable<T> src,
    string userName, string userPassword, string domainName,
    LogonType logonType = LogonType.LOGON32_LOGON_NEW_CREDENTIALS)
    => RunAsLoggedonUserAsyncEnumerable(userName, userPassword, domainName, () => src, logonType);

    static async IAsyncEnumerable<T> RunAsLoggedonUserAsyncEnumerable<T>(
        string userName, string userPassword, string domainName,
        Func<IAsyncEnumerable<T>> getSrc,
        LogonType logonType = LogonType.LOGON32_LOGON_NEW_CREDENTIALS)
    {
        // Unbounded, so a fast source can queue every item before the consumer reads any.
        BlockingCollection<T> output = new();

        Func<Task> producer = async () =>
        {
            try
            {
                // bracketing called code lines in try-finally allows us to call CompleteAdding on the collection
                // even if there's an exception

                SafeAccessTokenHandle safeAccessTokenHandle = LogonUser(userName, userPassword, domainName, logonType);

                try
                {
                    await RunAsLoggedonUserAsync(safeAccessTokenHandle, async () =>
                    {
                        // The source is enumerated inside the impersonated callback so every
                        // MoveNext runs under the logged-on user's token.
                        await foreach (T item in getSrc())
                            output.Add(item);
                    });
                }
                finally
                {
                    // make sure we dispose of safeAccessTokenHandle
                    safeAccessTokenHandle?.Dispose();
                }
            }
            finally
            {
                // Without CompleteAdding the consumer would wait forever, so it runs even when
                // LogonUser throws.
                output.CompleteAdding();
            }
        };

        // Task.Run moves the source enumeration off the consumer's thread so impersonation applies
        // only to the producer.
        Task producerTask = Task.Run(producer);

        try
        {
            // The consuming loop blocks this thread until the producer adds an item or calls
            // CompleteAdding; awaiting producerTask only after the loop rethrows any logon or
            // source exception to the caller.
            foreach (T item in output.GetConsumingEnumerable())
                yield return item;

            await producerTask;
        }
        finally
        {
            // Disposing the collection while the producer is still adding makes its Add throw,
            // which happens when the caller stops enumerating early.
            output.Dispose();
        }
    }

    static async Task<T> RunAsLoggedonUserAsync<T>(
        string userName, string userPassword, string domainName,
        Func<Task<T>> task,
        LogonType logonType = LogonType.LOGON32_LOGON_NEW_CREDENTIALS)
    {
        using SafeAccessTokenHandle safeAccessTokenHandle = LogonUser(userName, userPassword, domainName, logonType);

        // The token stays open until the awaited task completes, because the using scope ends
        // after the await.
        return await RunAsLoggedonUserAsync(safeAccessTokenHandle, task);
    }

    static async Task RunAsLoggedonUserAsync(
    SafeAccessTokenHandle safeAccessTokenHandle,
    Func<Task> task)
    {
        await WindowsIdentity.RunImpersonatedAsync(safeAccessTokenHandle, task);
    }

    static async Task<T> RunAsLoggedonUserAsync<T>(
    SafeAccessTokenHandle safeAccessTokenHandle,
    Func<Task<T>> task)
    {
        return await WindowsIdentity.RunImpersonatedAsync(safeAccessTokenHandle, task);
    }

    /// <summary>
    /// Runs the task as the given user, or as the current user when no user name is given.
    /// </summary>
    /// <param name="userName">Name of the user, optionally as domain\user or user@domain.</param>
    /// <param name="task">The task to run.</param>
    /// <param name="password">The password.</param>
    public static async Task<T> RunAsUserAsync<T>(string userName, Func<Task<T>> task, string password)
    {
        // With no user name the task runs under the current identity and the password is ignored.
        if (string.IsNullOrEmpty(userName))
            return await task();

        CheckUserAndPassword(userName, password);

        string user = userName;
        string? domain = null;

        // A backslash takes precedence: "a@b\c" splits to domain "a@b" and user "c". Names with
        // more than one separator are passed through whole with no domain.
        if (user.Contains('\\'))
        {
            string[] parts = user.Split('\\');
            if (parts.Length == 2)
            {
                user = parts[1];
                domain = parts[0];
            }
        }
        else
        {
            string[] parts = user.Split('@');
            if (parts.Length == 2)
            {
                user = parts[0];
                domain = parts[1];
            }
        }

        if (string.IsNullOrEmpty(domain))
            domain = langString.Default_domain;

        return await RunAsLoggedonUserAsync(user, password, domain, task, LogonType.LOGON32_LOGON_NEW_CREDENTIALS);
    }

    /// <summary>
    /// Checks the username and password format.
    /// </summary>
    /// <param name="userName">Name of the user.</param>
    /// <param name="password">The password.</param>
    public static void CheckUserAndPassword(string userName, string password)
    {
        if (string.IsNullOrEmpty(userName)) return;

        // More than one backslash, such as "a\b\c", is rejected; an extra "@" is not checked here.
        if (userName.Contains('\\') && userName.Split('\\').Length != 2)
            throw new Exception(langString.Invalid_ + userName);

        // The password check is skipped when there is no user name, since no logon happens then.
        if (string.IsNullOrEmpty(password))
            throw new Exception(langString.Must_have_password);
    }
}

// Stands in for the Windows Update Agent COM interop (WUApiLib, tlbimp of wuapi.dll), which NuGet does not serve:
// only the types and members 029 uses. Collections are plain lists; the session and the automatic-updates object
// throw PlatformNotSupportedException, as no Windows Update Agent is reachable through this stand-in.
using System.Collections;
using System.Runtime.InteropServices;

namespace WUApiLib
{
    public enum OperationResultCode { orcNotStarted, orcInProgress, orcSucceeded, orcSucceededWithErrors, orcFailed, orcAborted }
    public enum DownloadPriority { dpLow = 1, dpNormal, dpHigh, dpExtraHigh }
    public enum UpdateType { utSoftware = 1, utDriver }
    public enum tagUpdateOperation { uoInstallation = 1, uoUninstallation }

    public interface IUpdateIdentity { string UpdateID { get; } int RevisionNumber { get; } }
    public interface ICategory { string Name { get; } string Type { get; } }
    public interface ICategoryCollection : IEnumerable { int Count { get; } ICategory this[int index] { get; } }
    public interface IStringCollection : IEnumerable { int Count { get; } string this[int index] { get; set; } }
    public interface IUpdateException { string Message { get; } }

    public interface IUpdate
    {
        string Title { get; }
        bool EulaAccepted { get; }
        void AcceptEula();
        ICategoryCollection Categories { get; }
        bool IsDownloaded { get; }
        bool IsInstalled { get; }
        UpdateCollection BundledUpdates { get; }
    }

    public interface IUpdate2 : IUpdate
    {
        IUpdateIdentity Identity { get; }
        IStringCollection KBArticleIDs { get; }
        DateTime LastDeploymentChangeTime { get; }
        decimal MaxDownloadSize { get; }
        bool RebootRequired { get; }
        string MsrcSeverity { get; }
        string Description { get; }
        bool IsBeta { get; }
        bool IsHidden { get; }
        bool IsMandatory { get; }
        bool IsUninstallable { get; }
        UpdateType Type { get; }
        DownloadPriority DownloadPriority { get; }
        bool IsPresent { get; }
        bool AutoSelectOnWebSites { get; }
    }

    public interface IUpdateCollection : IEnumerable
    {
        int Count { get; }
        IUpdate this[int index] { get; set; }
        int Add(IUpdate value);
    }

    [ComImport, Guid("a376dd5e-09d4-427f-af7c-fed5b6e1c1d6"), CoClass(typeof(UpdateCollectionClass))]
    public interface UpdateCollection : IUpdateCollection { }

    public class UpdateCollectionClass : UpdateCollection
    {
        private readonly List<IUpdate> _items = new();
        public int Count => _items.Count;
        public IUpdate this[int index] { get => _items[index]; set => _items[index] = value; }
        public int Add(IUpdate value) { _items.Add(value); return _items.Count - 1; }
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public interface ISearchJob { }
    public interface ISearchCompletedCallbackArgs { }
    public interface ISearchCompletedCallback { void Invoke(ISearchJob searchJob, ISearchCompletedCallbackArgs callbackArgs); }
    public interface ISearchResult { OperationResultCode ResultCode { get; } UpdateCollection Updates { get; } IEnumerable Warnings { get; } }

    public interface IUpdateHistoryEntry
    {
        string Title { get; }
        DateTime Date { get; }
        string Description { get; }
        tagUpdateOperation Operation { get; }
        IUpdateIdentity UpdateIdentity { get; }
    }

    public interface IUpdateSearcher
    {
        bool Online { get; set; }
        ISearchJob BeginSearch(string criteria, object onCompleted, object state);
        ISearchResult EndSearch(ISearchJob searchJob);
        ISearchResult Search(string criteria);
        int GetTotalHistoryCount();
        IEnumerable QueryHistory(int startIndex, int count);
    }

    public interface IUpdateResult { OperationResultCode ResultCode { get; } }
    public interface IDownloadJob { object Updates { get; } void RequestAbort(); }
    public interface IDownloadResult { OperationResultCode ResultCode { get; } IUpdateResult GetUpdateResult(int updateIndex); }
    public interface IDownloadProgress { int CurrentUpdateIndex { get; } decimal TotalBytesDownloaded { get; } decimal TotalBytesToDownload { get; } }
    public interface IDownloadProgressChangedCallbackArgs { IDownloadProgress Progress { get; } }
    public interface IDownloadCompletedCallbackArgs { }
    public interface IDownloadProgressChangedCallback { void Invoke(IDownloadJob downloadJob, IDownloadProgressChangedCallbackArgs callbackArgs); }
    public interface IDownloadCompletedCallback { void Invoke(IDownloadJob downloadJob, IDownloadCompletedCallbackArgs callbackArgs); }

    public interface IUpdateDownloader
    {
        UpdateCollection Updates { get; set; }
        DownloadPriority Priority { get; set; }
        IDownloadJob BeginDownload(object onProgressChanged, object onCompleted, object state);
        IDownloadResult EndDownload(IDownloadJob value);
    }

    public interface IInstallationJob { UpdateCollection Updates { get; } void RequestAbort(); }
    public interface IInstallationResult { OperationResultCode ResultCode { get; } bool RebootRequired { get; } IUpdateResult GetUpdateResult(int updateIndex); }
    public interface IInstallationProgress { int CurrentUpdateIndex { get; } int CurrentUpdatePercentComplete { get; } }
    public interface IInstallationProgressChangedCallbackArgs { IInstallationProgress Progress { get; } }
    public interface IInstallationCompletedCallbackArgs { }
    public interface IInstallationProgressChangedCallback { void Invoke(IInstallationJob installationJob, IInstallationProgressChangedCallbackArgs callbackArgs); }
    public interface IInstallationCompletedCallback { void Invoke(IInstallationJob installationJob, IInstallationCompletedCallbackArgs callbackArgs); }

    public interface IUpdateInstaller
    {
        UpdateCollection Updates { get; set; }
        bool RebootRequiredBeforeInstallation { get; }
        object BeginInstall(object onProgressChanged, object onCompleted, object state);
        IInstallationResult EndInstall(object value);
        object BeginUninstall(object onProgressChanged, object onCompleted, object state);
        IInstallationResult EndUninstall(object value);
        IInstallationResult Uninstall();
    }

    public interface IUpdateSession
    {
        IUpdateSearcher CreateUpdateSearcher();
        IUpdateDownloader CreateUpdateDownloader();
        IUpdateInstaller CreateUpdateInstaller();
    }

    [ComImport, Guid("3ad1bcd8-1f1c-4c69-b8a1-7d9a1b9e6a01"), CoClass(typeof(UpdateSessionClass))]
    public interface UpdateSession : IUpdateSession { }

    public class UpdateSessionClass : UpdateSession
    {
        private static Exception NoAgent() => new PlatformNotSupportedException("The Windows Update Agent is not available.");
        public IUpdateSearcher CreateUpdateSearcher() => throw NoAgent();
        public IUpdateDownloader CreateUpdateDownloader() => throw NoAgent();
        public IUpdateInstaller CreateUpdateInstaller() => throw NoAgent();
    }

    public class AutomaticUpdatesClass
    {
        public bool ServiceEnabled => throw new PlatformNotSupportedException("The Windows Update Agent is not available.");
        public void EnableService() => throw new PlatformNotSupportedException("The Windows Update Agent is not available.");
    }
}

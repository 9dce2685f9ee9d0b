/*
 * Searches Windows Update either asynchronously, with results delivered through static delegates,
 * or synchronously. It also reads the install history and flattens bundled updates. StartSearch
 * resets the shared UpdateStatus, creates a session and an online searcher, and begins the search,
 * and constructing SearchStartedCallback reports Started at once. When the agent finishes,
 * SearchCompletedCallback ends the job through the static SearchJob and searcher, fills
 * ResultUpdates, and hands the collection and the status to JobEndCallback. The synchronous
 * helpers build their own session and searcher, and apart from UpdatesSearchSync resetting
 * ResultUpdates they leave the static search state alone.
 */
using System;
using System.Collections.Generic;
using WUApiLib;
using CYRORIO.Root;

namespace UpdatesExplorer
{
    public class UpdatesSearcher
    {
        /// <summary>
        /// Its constructor runs while StartSearch evaluates the BeginSearch arguments, so the
        /// started notice, with an empty error, goes out before the search is begun.
        /// </summary>
        public class SearchStartedCallback
        {
            public SearchStartedCallback()
            {
                UpdateStatus.SearchStatus = Status.Started;
                UpdateStatus.SearchError = "";
                OnNewResult(UpdateStatus);
            }
        }
        public static string FIND_AVAILABLE_UPDATES { get; } = "IsInstalled = 0";//Software updates not currently installed
        public static string FIND_INSTALLED_UPDATES { get; } = "IsInstalled = 1";//Software updates currently installed
        public static UpdatesErrors Errors { get; set; } = new UpdatesErrors();
        public static UpdateStatus UpdateStatus { get; set; } = new UpdateStatus();
        public static UpdateCollection SelectedUpdates { get; set; } = new UpdateCollectionClass();
        public static UpdateCollection ResultUpdates { get; set; } = new UpdateCollectionClass();
        public class SearchCompletedCallback : WUApiLib.ISearchCompletedCallback
        {
            public void Invoke(ISearchJob searchJob, ISearchCompletedCallbackArgs e)
            {
                // Replaced before EndSearch, so a failed search never hands back the previous
                // run's updates. If an exception hits partway through the loop, the updates added
                // so far are still passed on.
                ResultUpdates = new UpdateCollectionClass();
                try
                {
                    SearchResult = UpdateSearcher.EndSearch(SearchJob);

                    foreach (IUpdate item in SearchResult.Updates)
                    {
                        // The licence terms of each found update are accepted here, as a side
                        // effect of the search, before the update is added.
                        if (!item.EulaAccepted)
                        {
                            item.AcceptEula();
                        }
                        ICategoryCollection? ca = item.Categories;
                        if (ca != null)
                        {
                            foreach (WUApiLib.ICategory obj in ca)
                            {
                                string? categoryName = obj.Name;
                                string categoryType = obj.Type;
                            }
                        }
                        ResultUpdates.Add(item);
                    }

                    UpdateStatus.SearchStatus = Status.Completed;
                    UpdateStatus.SearchError = new SearchResultToString().ExtractResultCodeAndWarnings(SearchResult);
                }
                catch (Exception ex)
                {
                    UpdateStatus.SearchStatus = Status.CompletedError;
                    // If EndSearch threw, SearchResult still holds the previous search's result,
                    // or null on the first run, so the exception text is reported instead.
                    UpdateStatus.SearchError = ex.Message;
                }

                // Runs after both the success and the error path, so JobEndCallback fires once for
                // each completed search.
                OnJobEnd(ResultUpdates, UpdateStatus);
            }
        }

        public static UpdateSession? UpdateSession { get; set; }
        public static IUpdateSearcher? UpdateSearcher { get; set; }
        public static ISearchJob? SearchJob { get; set; }
        public static ISearchResult? SearchResult { get; set; }
        public static Action<UpdateStatus>? NewResultCallback { get; set; }
        public static Action<UpdateCollection, UpdateStatus>? JobEndCallback { get; set; }

        public static void OnNewResult(UpdateStatus updateStatus)
        {
            NewResultCallback?.Invoke(updateStatus);
        }

        public static void OnJobEnd(UpdateCollection updateCollection, UpdateStatus updateStatus)
        {
            JobEndCallback?.Invoke(updateCollection, updateStatus);
        }

        public static void StartSearch(string findType)
        {
            UpdateStatus.ClearSearchStatus();
            UpdateSession = new UpdateSessionClass();
            UpdateSearcher = UpdateSession.CreateUpdateSearcher();
            UpdateSearcher.Online = true;
            SearchJob = UpdateSearcher.BeginSearch(findType, new SearchCompletedCallback(), new SearchStartedCallback());

        }

        public static ISearchResult UpdatesSearchSync(string findType)
        {
            // Only resets the shared collection. The search result is returned, not stored.
            ResultUpdates = new UpdateCollectionClass();

            UpdateSession uSession = new UpdateSessionClass();
            IUpdateSearcher uSearcher = uSession.CreateUpdateSearcher();
            uSearcher.Online = true;

            //This is synchronus call
            return uSearcher.Search(findType);

        }

        public static Dictionary<string, DateTime> UpdatesHistorySync()
        {
            Dictionary<string, DateTime> updatesHistory = new Dictionary<string, DateTime>();

            UpdateSession uSession = new UpdateSessionClass();
            IUpdateSearcher uSearcher = uSession.CreateUpdateSearcher();

            // With no history the empty dictionary comes back without a query. Otherwise every
            // entry from index 0 is fetched in one call.
            int hCount = uSearcher.GetTotalHistoryCount();
            if (hCount < 1)
            {
                return updatesHistory;
            }
            foreach (IUpdateHistoryEntry uh in uSearcher.QueryHistory(0, hCount))
            {
                if (uh.Operation == tagUpdateOperation.uoInstallation && uh.UpdateIdentity != null)
                {
                    // The key joins revision number and update ID with no separator, e.g. revision
                    // 201 and ID "abc" give "201abc". Only installation entries count, and for
                    // repeated keys the latest date wins.
                    string uRevisionNumberGUID = $"{uh.UpdateIdentity.RevisionNumber}{uh.UpdateIdentity.UpdateID}";
                    if (!updatesHistory.ContainsKey(uRevisionNumberGUID))
                    {
                        updatesHistory[uRevisionNumberGUID] = uh.Date;
                    }
                    else
                    {
                        if (uh.UpdateIdentity != null && updatesHistory[uRevisionNumberGUID] < uh.Date)
                        {
                            updatesHistory[uRevisionNumberGUID] = uh.Date;
                        }
                    }
                }
            }
            return updatesHistory;
        }

        /// <summary>
        /// Depth-first: each update is appended before its bundled updates. A bundling B and C,
        /// with B bundling D, yields A, B, D, C, and duplicates are kept.
        /// </summary>
        public static void CollectBundledUpdates(List<IUpdate> updateTotalCollection, UpdateCollection updateCollection)
        {
            foreach (IUpdate u in updateCollection)
            {
                updateTotalCollection.Add(u);
                CollectBundledUpdates(updateTotalCollection, u.BundledUpdates);
            }
        }
    }

}

/*
 * Picks updates from a collection using a comma-separated list of KB or ID tokens, and logs the
 * current updates, the tokens and the result in three steps. It also filters collections down to
 * updates not yet downloaded or not yet installed. Logging goes through Information from the
 * Common base, which receives the parent passed to the constructor.
 */
using System;
using WUApiLib;
using CYRORIO.Root;

namespace UpdatesExplorer
{

    public class UpdatesSelector : Common
    {
        public UpdatesSelector(Common parent) : base(parent)
        {
        }

        public UpdateCollection? PrepareUpdatesList(string idOrKbString, UpdateCollection updates)
        {
            // A null or empty list selects nothing and returns null. A list that matches nothing
            // returns an empty collection instead.
            if (string.IsNullOrEmpty(idOrKbString))
                return null;
            UpdateCollection updateCollection = new UpdateCollectionClass();
            string[] idsOrKbs = idOrKbString.Split(',');
            Information("PREPARE UPDATE LIST (1/3). Current updates: ");
            foreach (IUpdate2 updt0 in updates)
            {
                string textKB = string.Empty;
                if (updt0.KBArticleIDs.Count > 0 && !string.IsNullOrEmpty(updt0.KBArticleIDs[0]))
                    textKB = "KB: " + updt0.KBArticleIDs[0] + " ";
                textKB = textKB + " ID: " + updt0?.Identity?.UpdateID;
                Information(textKB);
            };

            Information("PREPARE UPDATE LIST (2/3). ID/KB list for selection: ");
            foreach (string idOrKb1 in idsOrKbs)
                Information(idOrKb1);

            foreach (IUpdate2 update in updates)
            {
                bool needAdd = false;

                foreach (string idOrKb in idsOrKbs)
                {

                    string code = string.Empty;
                    // A token counts as KB if "KB" appears anywhere in it, but the first two
                    // characters after trimming are dropped, so " KB5001234" becomes "5001234".
                    // The match is a case-insensitive substring test against the first KB article
                    // ID only, so "KB500" also selects 5001234.
                    if (idOrKb.Contains("KB", StringComparison.InvariantCultureIgnoreCase))
                    {
                        code = idOrKb.Trim().Remove(0, 2);
                        if (update.KBArticleIDs.Count > 0 && !string.IsNullOrEmpty(update.KBArticleIDs[0]) && update.KBArticleIDs[0].Contains(code, StringComparison.InvariantCultureIgnoreCase))
                        {
                            needAdd = true;
                            break;
                        }
                    }

                    // A token containing both "KB" and "ID" is tried against both. A token with
                    // neither never matches.
                    if (idOrKb.Contains("ID", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Strips the prefix as for KB, e.g. "ID1a2b" gives "1a2b", which is then
                        // matched as a case-insensitive substring of the update ID.
                        code = idOrKb.Trim().Remove(0, 2);
                        if (update.Identity.UpdateID.Contains(code, StringComparison.InvariantCultureIgnoreCase))
                        {
                            needAdd = true;
                            break;
                        }
                    }
                }
                // The break on the first match keeps each update from being added twice, and
                // results follow the order of the input collection.
                if (needAdd)
                    updateCollection.Add(update);
            }

            Information("PREPARE UPDATE LIST (3/3. Result updates: ");
            foreach (IUpdate2 updt in updateCollection)
            {
                string textKB = string.Empty;
                if (updt.KBArticleIDs.Count > 0 && !string.IsNullOrEmpty(updt.KBArticleIDs[0]))
                    textKB = "KB: " + updt.KBArticleIDs[0] + " ";
                textKB = textKB + " ID: " + updt?.Identity?.UpdateID;
                Information(textKB);
            };

            return updateCollection;
        }

        /// <summary>
        /// Both filters return a new collection, possibly empty, and never null despite the
        /// nullable return type.
        /// </summary>
        public UpdateCollection? UpdatesForDownLoading(UpdateCollection selectedUpdates)
        {
            UpdateCollection? result = new UpdateCollectionClass();
            foreach (IUpdate update in selectedUpdates)
            {
                if (!update.IsDownloaded)
                    result.Add(update);
            }
            return result;
        }

        public UpdateCollection? UpdatesForInstallation(UpdateCollection selectedUpdates)
        {
            UpdateCollection? result = new UpdateCollectionClass();
            foreach (IUpdate update in selectedUpdates)
            {
                if (!update.IsInstalled)
                    result.Add(update);
            }
            return result;
        }


    }
}

// Stand-in for Steamworks.NET: SteamUGC (workshop create/update/submit with upload progress, detail queries, downloads, subscriptions).
using System;
using System.Collections.Generic;
using System.IO;

namespace Steamworks
{
    public static class SteamUGC
    {
        private class UpdateJob
        {
            public ulong itemId;
            public string title;
            public string contentFolder;
            public string previewFile;
            public List<string> tags;
            public ERemoteStoragePublishedFileVisibility? visibility;
            public string changeNote;

            public bool submitted;
            public SteamAPICall_t call;
            public EItemUpdateStatus status;
            public ulong contentBytes;
            public ulong previewBytes;
            public ulong processed;
        }

        private class Query
        {
            public List<ulong> ids;
            public bool sent;
        }

        // Runs spent uploading the content (the upload advances once per RunCallbacks).
        private const int UploadRuns = 8;

        private static SteamWorkshopStore s_store;
        private static readonly Dictionary<ulong, UpdateJob> s_updates = new Dictionary<ulong, UpdateJob>();
        private static readonly Dictionary<ulong, Query> s_queries = new Dictionary<ulong, Query>();
        private static ulong s_nextHandle = 1;

        // Read from its folder at first use (the folder is known once the client runs).
        internal static SteamWorkshopStore store
        {
            get { return s_store ?? (s_store = new SteamWorkshopStore()); }
        }

        static SteamUGC()
        {
            CallbackDispatcher.onRun += AdvanceUploads;
        }

        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType)
        {
            SteamAPI.RequireInit();
            var call = CallbackDispatcher.NewCall();
            if (!SteamStandIn.loggedOn)
            {
                CallbackDispatcher.Complete(call, new CreateItemResult_t { m_eResult = EResult.k_EResultNotLoggedOn });
                return call;
            }
            var item = store.Create(SteamStandIn.localSteamId, nConsumerAppId.m_AppId);
            CallbackDispatcher.Complete(call, new CreateItemResult_t
            {
                m_eResult = EResult.k_EResultOK,
                m_nPublishedFileId = new PublishedFileId_t(item.publishedFileId)
            });
            return call;
        }

        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID)
        {
            SteamAPI.RequireInit();
            var handle = s_nextHandle++;
            s_updates[handle] = new UpdateJob { itemId = nPublishedFileID.m_PublishedFileId };
            return new UGCUpdateHandle_t(handle);
        }

        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle)
        {
            var job = OpenJob(handle);
            if (job == null || pchTitle == null || pchTitle.Length > 128)
            {
                return false;
            }
            job.title = pchTitle;
            return true;
        }

        public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription)
        {
            var job = OpenJob(handle);
            return job != null && pchDescription != null && pchDescription.Length <= 8000;
        }

        public static bool SetItemUpdateLanguage(UGCUpdateHandle_t handle, string pchLanguage)
        {
            var job = OpenJob(handle);
            return job != null && pchLanguage != null;
        }

        public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility eVisibility)
        {
            var job = OpenJob(handle);
            if (job == null)
            {
                return false;
            }
            job.visibility = eVisibility;
            return true;
        }

        public static bool SetItemTags(UGCUpdateHandle_t updateHandle, IList<string> pTags)
        {
            var job = OpenJob(updateHandle);
            if (job == null || pTags == null)
            {
                return false;
            }
            job.tags = new List<string>(pTags);
            return true;
        }

        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder)
        {
            var job = OpenJob(handle);
            if (job == null || string.IsNullOrEmpty(pszContentFolder))
            {
                return false;
            }
            job.contentFolder = pszContentFolder;
            return true;
        }

        public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile)
        {
            var job = OpenJob(handle);
            if (job == null || string.IsNullOrEmpty(pszPreviewFile))
            {
                return false;
            }
            job.previewFile = pszPreviewFile;
            return true;
        }

        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote)
        {
            var job = OpenJob(handle);
            if (job == null)
            {
                return SteamAPICall_t.Invalid;
            }
            job.submitted = true;
            job.changeNote = pchChangeNote ?? "";
            job.call = CallbackDispatcher.NewCall();

            var item = store.Find(job.itemId);
            EResult error = EResult.k_EResultOK;
            if (!SteamStandIn.loggedOn)
            {
                error = EResult.k_EResultNotLoggedOn;
            }
            else if (item == null)
            {
                error = EResult.k_EResultFileNotFound;
            }
            else if (item.ownerSteamId != SteamStandIn.localSteamId)
            {
                error = EResult.k_EResultAccessDenied;
            }
            else if ((job.contentFolder != null && !Directory.Exists(job.contentFolder)) ||
                     (job.previewFile != null && !File.Exists(job.previewFile)))
            {
                error = EResult.k_EResultFileNotFound;
            }

            if (error != EResult.k_EResultOK)
            {
                s_updates.Remove(handle.m_UGCUpdateHandle);
                CallbackDispatcher.Complete(job.call, new SubmitItemUpdateResult_t { m_eResult = error, m_nPublishedFileId = new PublishedFileId_t(job.itemId) });
                return job.call;
            }

            job.contentBytes = (ulong)SteamWorkshopStore.FolderSize(job.contentFolder);
            job.previewBytes = job.previewFile != null ? (ulong)new FileInfo(job.previewFile).Length : 0ul;
            job.status = EItemUpdateStatus.k_EItemUpdateStatusPreparingConfig;
            return job.call;
        }

        public static EItemUpdateStatus GetItemUpdateProgress(UGCUpdateHandle_t handle, out ulong punBytesProcessed, out ulong punBytesTotal)
        {
            SteamAPI.RequireInit();
            UpdateJob job;
            if (!s_updates.TryGetValue(handle.m_UGCUpdateHandle, out job) || !job.submitted)
            {
                punBytesProcessed = 0;
                punBytesTotal = 0;
                return EItemUpdateStatus.k_EItemUpdateStatusInvalid;
            }
            bool counting = job.status >= EItemUpdateStatus.k_EItemUpdateStatusUploadingContent;
            punBytesProcessed = counting ? job.processed : 0;
            punBytesTotal = counting ? job.contentBytes + job.previewBytes : 0;
            return job.status;
        }

        public static UGCQueryHandle_t CreateQueryUGCDetailsRequest(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs)
        {
            SteamAPI.RequireInit();
            if (pvecPublishedFileID == null || unNumPublishedFileIDs == 0 || unNumPublishedFileIDs > pvecPublishedFileID.Length)
            {
                return UGCQueryHandle_t.Invalid;
            }
            var ids = new List<ulong>();
            for (int i = 0; i < unNumPublishedFileIDs; i++)
            {
                ids.Add(pvecPublishedFileID[i].m_PublishedFileId);
            }
            var handle = s_nextHandle++;
            s_queries[handle] = new Query { ids = ids };
            return new UGCQueryHandle_t(handle);
        }

        public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle)
        {
            SteamAPI.RequireInit();
            Query query;
            if (!s_queries.TryGetValue(handle.m_UGCQueryHandle, out query) || query.sent)
            {
                return SteamAPICall_t.Invalid;
            }
            query.sent = true;
            var call = CallbackDispatcher.NewCall();
            CallbackDispatcher.Complete(call, new SteamUGCQueryCompleted_t
            {
                m_eResult = SteamStandIn.loggedOn ? EResult.k_EResultOK : EResult.k_EResultNoConnection,
                m_unNumResultsReturned = SteamStandIn.loggedOn ? (uint)query.ids.Count : 0u
            });
            return call;
        }

        public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
        {
            SteamAPI.RequireInit();
            pDetails = new SteamUGCDetails_t { m_rgchTags = "" };
            Query query;
            if (!s_queries.TryGetValue(handle.m_UGCQueryHandle, out query) || !query.sent || index >= query.ids.Count)
            {
                return false;
            }
            var id = query.ids[(int)index];
            pDetails.m_nPublishedFileId = new PublishedFileId_t(id);
            var item = store.Find(id);
            if (item == null || !store.IsVisibleTo(item, SteamStandIn.localSteamId))
            {
                return true;
            }
            pDetails.m_ulSteamIDOwner = item.ownerSteamId;
            pDetails.m_rgchTags = string.Join(",", item.tags);
            return true;
        }

        public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t handle)
        {
            SteamAPI.RequireInit();
            return s_queries.Remove(handle.m_UGCQueryHandle);
        }

        // Downloads (installs) an item; DownloadItemResult_t follows a couple of RunCallbacks later.
        public static bool DownloadItem(PublishedFileId_t nPublishedFileID, bool bHighPriority)
        {
            SteamAPI.RequireInit();
            var item = store.Find(nPublishedFileID.m_PublishedFileId);
            if (item == null || !SteamStandIn.loggedOn || !store.IsVisibleTo(item, SteamStandIn.localSteamId))
            {
                return false;
            }
            CallbackDispatcher.Schedule(() =>
            {
                item.installed = item.hasContent;
                store.Save(item);
                CallbackDispatcher.Post(new DownloadItemResult_t
                {
                    m_unAppID = new AppId_t(item.consumerAppId),
                    m_nPublishedFileId = new PublishedFileId_t(item.publishedFileId),
                    m_eResult = item.hasContent ? EResult.k_EResultOK : EResult.k_EResultFileNotFound
                });
            }, bHighPriority ? 1 : 2);
            return true;
        }

        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            SteamAPI.RequireInit();
            var item = store.Find(nPublishedFileID.m_PublishedFileId);
            if (item == null || !item.installed || !Directory.Exists(item.folder))
            {
                punSizeOnDisk = 0;
                pchFolder = "";
                punTimeStamp = 0;
                return false;
            }
            punSizeOnDisk = (ulong)SteamWorkshopStore.FolderSize(item.folder);
            pchFolder = item.folder.Length < cchFolderSize ? item.folder : item.folder.Substring(0, (int)cchFolderSize - 1);
            punTimeStamp = item.timeUpdated;
            return true;
        }

        public static uint GetNumSubscribedItems()
        {
            SteamAPI.RequireInit();
            return (uint)store.subscribed.Count;
        }

        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries)
        {
            SteamAPI.RequireInit();
            if (pvecPublishedFileID == null)
            {
                return 0;
            }
            uint count = (uint)Math.Min(Math.Min(cMaxEntries, (uint)pvecPublishedFileID.Length), (uint)store.subscribed.Count);
            for (int i = 0; i < count; i++)
            {
                pvecPublishedFileID[i] = new PublishedFileId_t(store.subscribed[i]);
            }
            return count;
        }

        internal static void ResetStore()
        {
            s_store = null;
            s_updates.Clear();
            s_queries.Clear();
        }

        private static UpdateJob OpenJob(UGCUpdateHandle_t handle)
        {
            SteamAPI.RequireInit();
            UpdateJob job;
            return s_updates.TryGetValue(handle.m_UGCUpdateHandle, out job) && !job.submitted ? job : null;
        }

        // One step per RunCallbacks: config, content preparation, content upload in UploadRuns slices, preview, commit.
        private static void AdvanceUploads()
        {
            foreach (var pair in new List<KeyValuePair<ulong, UpdateJob>>(s_updates))
            {
                var job = pair.Value;
                if (!job.submitted)
                {
                    continue;
                }
                switch (job.status)
                {
                    case EItemUpdateStatus.k_EItemUpdateStatusPreparingConfig:
                        job.status = EItemUpdateStatus.k_EItemUpdateStatusPreparingContent;
                        break;
                    case EItemUpdateStatus.k_EItemUpdateStatusPreparingContent:
                        job.status = EItemUpdateStatus.k_EItemUpdateStatusUploadingContent;
                        break;
                    case EItemUpdateStatus.k_EItemUpdateStatusUploadingContent:
                        ulong slice = Math.Max(1ul, (job.contentBytes + UploadRuns - 1) / UploadRuns);
                        job.processed = Math.Min(job.contentBytes, job.processed + slice);
                        if (job.processed >= job.contentBytes)
                        {
                            job.status = EItemUpdateStatus.k_EItemUpdateStatusUploadingPreviewFile;
                        }
                        break;
                    case EItemUpdateStatus.k_EItemUpdateStatusUploadingPreviewFile:
                        job.processed = job.contentBytes + job.previewBytes;
                        job.status = EItemUpdateStatus.k_EItemUpdateStatusCommittingChanges;
                        break;
                    case EItemUpdateStatus.k_EItemUpdateStatusCommittingChanges:
                        Commit(job);
                        s_updates.Remove(pair.Key);
                        break;
                }
            }
        }

        private static void Commit(UpdateJob job)
        {
            var result = new SubmitItemUpdateResult_t
            {
                m_eResult = EResult.k_EResultOK,
                m_nPublishedFileId = new PublishedFileId_t(job.itemId)
            };
            var item = store.Find(job.itemId);
            if (item == null)
            {
                result.m_eResult = EResult.k_EResultFileNotFound;
                CallbackDispatcher.Complete(job.call, result);
                return;
            }
            try
            {
                if (job.contentFolder != null)
                {
                    store.CopyContent(item, job.contentFolder);
                }
            }
            catch (IOException)
            {
                result.m_eResult = EResult.k_EResultFail;
                CallbackDispatcher.Complete(job.call, result);
                return;
            }
            if (job.title != null) item.title = job.title;
            if (job.tags != null) item.tags = job.tags;
            if (job.visibility.HasValue) item.visibility = job.visibility.Value;
            if (job.previewFile != null) item.previewFile = Path.GetFullPath(job.previewFile);
            item.changeNotes.Add(job.changeNote);
            item.timeUpdated = SteamWorkshopStore.Now();
            store.Save(item);
            CallbackDispatcher.Complete(job.call, result);
        }
    }
}

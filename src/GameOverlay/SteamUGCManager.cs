/*
 * Bridges Steam Workshop items and the car-part database. Subscribed or downloaded items tagged
 * both Car and Skin are looked up, their install folders are queued in m_pendingCarPackages, and
 * Update imports them one per call once the database accepts externals. It also uploads and
 * updates car skin folders as private Workshop items. The update handle in m_pendingUpdate is
 * non-zero from StartItemUpdate until the submit callback clears it, and that drives the progress
 * display and IsSomethingUploading. Init must run first: it creates the call results, registers
 * the download callback and starts the query of items already subscribed.
 */
using ArrayExtension;
using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;

namespace GameOverlay
{
    public class SteamUGCManager : IUGCManager
    {
        const uint WorkshopAppId = 0u; // Steam app id placeholder

        /// <summary>
        /// Filled by query callbacks and drained from the end by Update, so packages import
        /// last-in, first-out.
        /// </summary>
        List<UGCDescriptor> m_pendingCarPackages = new List<UGCDescriptor>();

        /// <summary>
        /// Holds every id passed to RequestCarPackage. Nothing removes ids, so each one is
        /// downloaded at most once per instance.
        /// </summary>
        HashSet<ulong> m_requestedPackages = new HashSet<ulong>();

        IGameOverlay m_host;

        /// <summary>
        /// These single call results are shared by all uploads, updates and ownership checks.
        /// </summary>
        CallResult<CreateItemResult_t> m_itemCreated;
        CallResult<SteamUGCQueryCompleted_t> m_itemInfo;
        CallResult<SteamUGCQueryCompleted_t> m_queryInstalledResult = CallResult<SteamUGCQueryCompleted_t>.Create();
        CallResult<SubmitItemUpdateResult_t> m_itemUpdated;
        Callback<DownloadItemResult_t> m_DownloadItemResult;

        UGCUpdateHandle_t m_pendingUpdate;
        GamePrefs m_prefs;

        /// <summary>
        /// Lowercase extensions accepted for preview images found next to a package folder.
        /// </summary>
        HashSet<string> m_imageExtensions = new HashSet<string>
        {
            ".png",
            ".tga",
            ".jpg",
            ".jpeg",
            ".gif"
        };

        /// <summary>
        /// Keeps the per-download query call results referenced until their callbacks run.
        /// </summary>
        List<CallResult<SteamUGCQueryCompleted_t>> m_queryRequestedList = new List<CallResult<SteamUGCQueryCompleted_t>>();

        public void Init(IGameOverlay host)
        {
            m_host = host;

            m_itemCreated = new CallResult<CreateItemResult_t>();
            m_itemInfo = new CallResult<SteamUGCQueryCompleted_t>();
            m_itemUpdated = new CallResult<SubmitItemUpdateResult_t>();

            m_DownloadItemResult = Steamworks.Callback<DownloadItemResult_t>.Create(OnCarItemDownloaded);

            QueryInstalledWorkshopItems();

            // Prefs resolve only once the engine starts. Until then m_prefs is null, and
            // RequestCarPackage does not filter by the workshop setting.
            GameEvents.OnGameEngineStart.Subscribe(GameEventFlag.OneCall, e =>
            {
                m_prefs = DI.DependencyInjector.Resolve<GamePrefs>();
            });
        }

        public bool IsSomethingUploading()
        {
            return m_pendingUpdate.m_UGCUpdateHandle != 0;
        }

        /// <summary>
        /// Takes the most recently queued package, or returns null when the queue is empty.
        /// </summary>
        private UGCDescriptor PopPendingPackage()
        {
            if(m_pendingCarPackages.Count == 0)
            {
                return null;
            }

            var package = m_pendingCarPackages[m_pendingCarPackages.Count - 1];

            m_pendingCarPackages.RemoveAt(m_pendingCarPackages.Count - 1);

            return package;
        }

        public void Flush()
        {
            // Checked first because Update pops nothing while the database is not ready, and the
            // loop below would then never end.
            if (!Customization.CarPartDatabase.isReadyForLoadExternals)
            {
                GameLog.Print(AlertLevel.Error, "SteamUGCManager", "Can't flush!");
                return;
            }

            while(m_pendingCarPackages.Count > 0)
            {
                Update();
            }
        }

        public void Update()
        {
            if (Customization.CarPartDatabase.isReadyForLoadExternals)
            {
                // Only one package is imported per call, which spreads the work across calls.
                var pendingPackage = PopPendingPackage();

                if(pendingPackage != null)
                {
                    // The package id goes both to the import and to the UGCReady event.
                    Customization.CarPartDatabase.ImportExternalData(pendingPackage.path, pendingPackage.id);

                    GameEvents.UGCReady(pendingPackage.id);

                    CarPartExternalLoader.CleanUp();
                }
            }

            if(m_pendingUpdate.m_UGCUpdateHandle != 0)
            {
                ulong prog;
                ulong total;
                SteamUGC.GetItemUpdateProgress(m_pendingUpdate, out prog, out total);

                // Percent uploaded, rounded: 250 of 1000 gives 25. Before anything is reported
                // both values are zero, and 0/0 is NaN, which is skipped.
                var progress = UnityEngine.Mathf.Round((float)(prog / (double)total * 100));

                if (!float.IsNaN(progress))
                {
                    GUICommonGodVoice.ShowText($"{progress}%", 10f, null, true);
                }
            }
        }

        public void UploadCarPackage(string carName, string path, Action<ulong> uploadedID)
        {
            // CreateItem only reserves a Workshop id; the content is attached in the callback
            // through an update handle.
            var call = SteamUGC.CreateItem(new AppId_t(WorkshopAppId), EWorkshopFileType.k_EWorkshopFileTypeCommunity);

            m_itemCreated.Set(call, (cb, failure) =>
            {
                if (failure)
                {
                    GUICommonGodVoice.ShowText($"CreateItem: failed");
                    // Every failure path reports 0 to uploadedID instead of an id.
                    uploadedID.SafeCall(0);
                    return;
                }

                if(cb.m_eResult != EResult.k_EResultOK)
                {
                    GUICommonGodVoice.ShowText($"CreateItem: {cb.m_eResult}");
                    uploadedID.SafeCall(0);
                    return;
                }

                var dir = new DirectoryInfo(path);
                // Preview candidates are sibling files whose names start with the folder name, and
                // the predicate accepts only image extensions. For .../Skins/Red, both Red.png and
                // Red_preview.jpg qualify, while Red.txt does not. Only the first match is used.
                var previews = dir.Parent.GetFiles(dir.Name + "*.*", SearchOption.TopDirectoryOnly).FilterNotNull(info => 
                {
                    return m_imageExtensions.Contains(info.Extension.ToLower());
                });

                // Storing the handle here marks an upload as in progress for Update and
                // IsSomethingUploading.
                m_pendingUpdate = SteamUGC.StartItemUpdate(new AppId_t(WorkshopAppId), cb.m_nPublishedFileId);

                SteamUGC.SetItemUpdateLanguage(m_pendingUpdate, "eng");
                // The Workshop title is the package folder name, and the tags are what the
                // download queries test for.
                SteamUGC.SetItemTitle(m_pendingUpdate, dir.Name);
                SteamUGC.SetItemTags(m_pendingUpdate, new[] {"Car", "Skin", carName });
                SteamUGC.SetItemDescription(m_pendingUpdate, "Description");

                if(previews != null && previews.Length > 0)
                {
                    SteamUGC.SetItemPreview(m_pendingUpdate, previews[0].FullName);
                }

                SteamUGC.SetItemContent(m_pendingUpdate, path);
                SteamUGC.SetItemVisibility(m_pendingUpdate, ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate);

                var submit = SteamUGC.SubmitItemUpdate(m_pendingUpdate, "Initial upload");

                m_itemUpdated.Set(submit, (callback, fail) => 
                {
                    // Cleared before the result is checked, so a failed submit also ends the
                    // progress display.
                    m_pendingUpdate.m_UGCUpdateHandle = 0;

                    if (fail)
                    {
                        uploadedID.SafeCall(0);
                        return;
                    }

                    if (callback.m_eResult != EResult.k_EResultOK)
                    {
                        uploadedID.SafeCall(0);
                        GUICommonGodVoice.ShowText($"UploadItem: {callback.m_eResult}");
                        return;
                    }

                    // On success the caller receives the published file id.
                    uploadedID.SafeCall(callback.m_nPublishedFileId.m_PublishedFileId);
                    GUICommonGodVoice.ShowText($"Uploaded: {callback.m_eResult}");
                });
            });
        }

        public void IsMyCarPackage(ulong id, Action<bool> isMy)
        {
            // Details query for this single id; the query handle must be released on every path.
            var request = SteamUGC.CreateQueryUGCDetailsRequest(new PublishedFileId_t[] { new PublishedFileId_t(id) }, 1);

            var call = SteamUGC.SendQueryUGCRequest(request);

            m_itemInfo.Set(call, (callback, fail) =>
            {
                // On IO failure, isMy is never called.
                if (fail)
                {
                    SteamUGC.ReleaseQueryUGCRequest(request);
                    return;
                }

                SteamUGCDetails_t item;
                SteamUGC.GetQueryUGCResult(request, 0, out item);

                SteamUGC.ReleaseQueryUGCRequest(request);

                // Ownership compares the item's owner Steam ID with the host player's uid.
                isMy.SafeCall(item.m_ulSteamIDOwner == m_host.player.id.uid);
            });
        }

        /// <summary>
        /// Replaces the content, preview, visibility and tags of an existing item. Title,
        /// description and language are left as they are, and the result is only shown as text.
        /// </summary>
        public void UpdateCarPackage(string carName, string path, ulong id)
        {
            var dir = new DirectoryInfo(path);
            var previews = dir.Parent.GetFiles(dir.Name + "*.*", SearchOption.TopDirectoryOnly).FilterNotNull(info =>
            {
                return m_imageExtensions.Contains(info.Extension.ToLower());
            });

            m_pendingUpdate = SteamUGC.StartItemUpdate(new AppId_t(WorkshopAppId), new PublishedFileId_t(id));

            SteamUGC.SetItemContent(m_pendingUpdate, path);

            if (previews != null && previews.Length > 0)
            {
                SteamUGC.SetItemPreview(m_pendingUpdate, previews[0].FullName);
            }

            SteamUGC.SetItemVisibility(m_pendingUpdate, ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate);
            SteamUGC.SetItemTags(m_pendingUpdate, new[] { "Car", "Skin", carName });

            var submit = SteamUGC.SubmitItemUpdate(m_pendingUpdate, "Update");

            m_itemUpdated.Set(submit, (callback, fail) => 
            {
                m_pendingUpdate.m_UGCUpdateHandle = 0;

                if (fail)
                {
                    return;
                }

                if (callback.m_eResult != EResult.k_EResultOK)
                {
                    GUICommonGodVoice.ShowText($"UpdatedItem: {callback.m_eResult}");
                    return;
                }

                GUICommonGodVoice.ShowText($"UpdatedItem: {callback.m_eResult}");
            });
        }

        public void RequestCarPackage(ulong id)
        {
            // Skipped only when prefs are loaded and network workshop cars are turned off.
            if(m_prefs != null && !m_prefs.globals.workshopNetworkCars)
            {
                return;
            }

            if (m_requestedPackages.Contains(id))
            {
                return;
            }

            m_requestedPackages.Add(id);

            // Download results arrive through OnCarItemDownloaded, which Init registers.
            SteamUGC.DownloadItem(new PublishedFileId_t(id), false);
        }

        private void OnCarItemDownloaded(DownloadItemResult_t pCallback)
        {
            // The callback carries an app id, and results for any other app are ignored.
            if(pCallback.m_unAppID != new AppId_t(WorkshopAppId))
            {
                return;
            }

            if(pCallback.m_eResult != EResult.k_EResultOK)
            {
                return;
            }

            var query = SteamUGC.CreateQueryUGCDetailsRequest(new PublishedFileId_t[] { pCallback.m_nPublishedFileId }, 1);

            var call = SteamUGC.SendQueryUGCRequest(query);

            // A fresh call result per download, so concurrent detail queries each keep their own
            // callback.
            var m_query = new CallResult<SteamUGCQueryCompleted_t>();

            m_queryRequestedList.Add(m_query);

            m_query.Set(call, (param, ioFailure) => 
            {
                m_queryRequestedList.Remove(m_query);

                if (!ioFailure && param.m_eResult == EResult.k_EResultOK)
                {
                    for(var i = 0u; i < param.m_unNumResultsReturned; i++)
                    {
                        SteamUGCDetails_t details;
                        if(SteamUGC.GetQueryUGCResult(query, i, out details))
                        {
                            // Tags arrive as one comma-separated string: "Car,Skin,Sedan" passes
                            // the test below, while "Car,Decal" does not.
                            var tags = new HashSet<string>(details.m_rgchTags.Split(','));

                            if (tags.Contains("Car") && tags.Contains("Skin"))
                            {
                                var pubFileId = details.m_nPublishedFileId;

                                ulong pnSizeOnDisk;
                                string temp;
                                const UInt32 cchFolderSize = 1024u;
                                uint pnTimeStamp;

                                // Queued only if Steam reports the item installed, giving its
                                // folder path in a buffer of 1024 characters. Unlike the scan of
                                // installed items, no car.xml check is made here.
                                if (SteamUGC.GetItemInstallInfo(pubFileId, out pnSizeOnDisk, out temp, cchFolderSize, out pnTimeStamp))
                                {
                                    var pendingPackage = new UGCDescriptor()
                                    {
                                        path = temp,
                                        id = pubFileId.m_PublishedFileId
                                    };

                                    m_pendingCarPackages.Add(pendingPackage);
                                }
                            }
                        }
                    }
                }
            });
        }

        private void QueryInstalledWorkshopItems()
        {
            // The array is sized to the subscription count. If GetSubscribedItems fills a
            // different number, for example because subscriptions changed in between, the scan is
            // abandoned.
            var num = SteamUGC.GetNumSubscribedItems();
            var ids = new PublishedFileId_t[num];

            if (SteamUGC.GetSubscribedItems(ids, (uint)ids.Length) != num)
            {
                return;
            }

            // One details query covers all subscribed ids, and results are read by index up to
            // m_unNumResultsReturned.
            var query = SteamUGC.CreateQueryUGCDetailsRequest(ids, (uint)ids.Length);

            var call = SteamUGC.SendQueryUGCRequest(query);

            m_queryInstalledResult.Set(call, (param, ioFailure) => 
            {
                if (!ioFailure && param.m_eResult == EResult.k_EResultOK)
                {
                    for (var i = 0u; i < param.m_unNumResultsReturned; i++)
                    {
                        SteamUGCDetails_t details;
                        if (SteamUGC.GetQueryUGCResult(query, i, out details))
                        {
                            var tags = new HashSet<string>(details.m_rgchTags.Split(','));

                            if (tags.Contains("Car") && tags.Contains("Skin"))
                            {
                                var id = details.m_nPublishedFileId;

                                ulong pnSizeOnDisk;
                                string temp;
                                const UInt32 cchFolderSize = 1024u;
                                uint pnTimeStamp;

                                if (SteamUGC.GetItemInstallInfo(id, out pnSizeOnDisk, out temp, cchFolderSize, out pnTimeStamp))
                                {
                                    // Only folders containing car.xml are queued, so installed
                                    // items without it never reach the import.
                                    if (System.IO.File.Exists(temp + Path.AltDirectorySeparatorChar + "car.xml"))
                                    {
                                        var pendingPackage = new UGCDescriptor()
                                        {
                                            path = temp,
                                            id = id.m_PublishedFileId
                                        };

                                        m_pendingCarPackages.Add(pendingPackage);
                                    }
                                }
                            }
                        }
                    }
                }
            });
        }

    }
}

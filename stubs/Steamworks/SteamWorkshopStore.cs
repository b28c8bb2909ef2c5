// Stand-in for the Steam Workshop service behind SteamUGC: items, their folders under persistentDataPath/steam_ugc/<id>/, subscriptions.
using System;
using System.Collections.Generic;
using System.IO;

namespace Steamworks
{
    // One workshop item as the service holds it (tests read it; only the service changes it).
    public class SteamWorkshopItem
    {
        public ulong publishedFileId { get; internal set; }
        public ulong ownerSteamId { get; internal set; }
        public uint consumerAppId { get; internal set; }
        public string title { get; internal set; } = "";
        public List<string> tags { get; internal set; } = new List<string>();
        public ERemoteStoragePublishedFileVisibility visibility { get; internal set; }
        public string previewFile { get; internal set; } = "";
        public List<string> changeNotes { get; } = new List<string>();
        public uint timeUpdated { get; internal set; }
        public bool hasContent { get; internal set; }
        // The item's folder: content is copied here when an update is committed.
        public string folder { get; internal set; }
        public bool subscribed { get; internal set; }
        public bool installed { get; internal set; }
    }

    internal class SteamWorkshopStore
    {
        private readonly Dictionary<ulong, SteamWorkshopItem> m_items = new Dictionary<ulong, SteamWorkshopItem>();
        private readonly List<ulong> m_subscribed = new List<ulong>();
        private ulong m_nextId = 2000000001ul;

        public string root
        {
            get { return Path.Combine(UnityEngine.Application.persistentDataPath, "steam_ugc"); }
        }

        public List<ulong> subscribed { get { return m_subscribed; } }

        public SteamWorkshopItem Find(ulong id)
        {
            SteamWorkshopItem item;
            return m_items.TryGetValue(id, out item) ? item : null;
        }

        public SteamWorkshopItem Create(ulong owner, uint consumerApp)
        {
            // Folders left by an earlier run keep their ids.
            while (m_items.ContainsKey(m_nextId) || Directory.Exists(Path.Combine(root, m_nextId.ToString())))
            {
                m_nextId++;
            }
            var item = new SteamWorkshopItem
            {
                publishedFileId = m_nextId++,
                ownerSteamId = owner,
                consumerAppId = consumerApp,
                visibility = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate,
                timeUpdated = Now()
            };
            item.folder = Path.Combine(root, item.publishedFileId.ToString());
            m_items[item.publishedFileId] = item;
            return item;
        }

        public ulong Publish(ulong owner, string title, string[] tags, string contentFolder)
        {
            var item = Create(owner, SteamStandIn.appId);
            item.title = title ?? "";
            item.tags = new List<string>(tags ?? new string[0]);
            item.visibility = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic;
            if (!string.IsNullOrEmpty(contentFolder))
            {
                CopyContent(item, contentFolder);
            }
            return item.publishedFileId;
        }

        public void Subscribe(ulong id)
        {
            var item = Find(id);
            if (item == null)
            {
                throw new ArgumentException("no workshop item " + id);
            }
            item.subscribed = true;
            if (!m_subscribed.Contains(id))
            {
                m_subscribed.Add(id);
            }
            item.installed = item.hasContent;
        }

        public bool IsVisibleTo(SteamWorkshopItem item, ulong steamId)
        {
            return item.ownerSteamId == steamId || item.subscribed ||
                   item.visibility != ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate;
        }

        public void CopyContent(SteamWorkshopItem item, string contentFolder)
        {
            var src = Path.GetFullPath(contentFolder);
            var dst = Path.GetFullPath(item.folder);
            if (!string.Equals(src.TrimEnd(Path.DirectorySeparatorChar), dst.TrimEnd(Path.DirectorySeparatorChar), StringComparison.Ordinal))
            {
                if (Directory.Exists(dst))
                {
                    Directory.Delete(dst, true);
                }
                CopyDirectory(src, dst);
            }
            item.hasContent = true;
            if (item.subscribed)
            {
                item.installed = true;
            }
        }

        public static long FolderSize(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return 0;
            }
            long size = 0;
            foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                size += new FileInfo(file).Length;
            }
            return size;
        }

        public static uint Now()
        {
            return (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private static void CopyDirectory(string src, string dst)
        {
            Directory.CreateDirectory(dst);
            foreach (var file in Directory.GetFiles(src))
            {
                File.Copy(file, Path.Combine(dst, Path.GetFileName(file)), true);
            }
            foreach (var dir in Directory.GetDirectories(src))
            {
                CopyDirectory(dir, Path.Combine(dst, Path.GetFileName(dir)));
            }
        }
    }
}

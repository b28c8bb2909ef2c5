// Stand-in for the Steam Workshop service behind SteamUGC: items, their folders under persistentDataPath/steam_ugc/<id>/, subscriptions.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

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
        public List<string> changeNotes { get; internal set; } = new List<string>();
        public uint timeUpdated { get; internal set; }
        [SimpleJSON.JsonIgnore]
        public bool hasContent { get; internal set; }
        // The item's folder: content is copied here when an update is committed.
        [SimpleJSON.JsonIgnore]
        public string folder { get; internal set; }
        public bool subscribed { get; internal set; }
        public bool installed { get; internal set; }
    }

    internal class SteamWorkshopStore
    {
        private readonly Dictionary<ulong, SteamWorkshopItem> m_items = new Dictionary<ulong, SteamWorkshopItem>();
        private readonly List<ulong> m_subscribed = new List<ulong>();
        private ulong m_nextId = 2000000001ul;
        private static readonly JsonSerializerSettings s_records = new JsonSerializerSettings { ContractResolver = SimpleJSON.FieldContractResolver.instance };

        // The service keeps its items in the folder: <id>/ holds an item's content, <id>.json its record (owner, title,
        // tags, visibility, subscribed, installed). A folder placed there without a record is a public item of nobody known.
        public SteamWorkshopStore()
        {
            string[] entries = Directory.Exists(root) ? Directory.GetFileSystemEntries(root) : new string[0];
            Array.Sort(entries, StringComparer.Ordinal);
            foreach (string entry in entries)
            {
                ulong id;
                SteamWorkshopItem item = ulong.TryParse(Path.GetFileNameWithoutExtension(entry), out id) ? Find(id) : null;
                if (item != null && item.subscribed && !m_subscribed.Contains(id))
                {
                    m_subscribed.Add(id);
                }
            }
        }

        public string root
        {
            get { return Path.Combine(UnityEngine.Application.persistentDataPath, "steam_ugc"); }
        }

        // Writes the item's record.
        public void Save(SteamWorkshopItem item)
        {
            Directory.CreateDirectory(root);
            File.WriteAllText(item.folder + ".json", JsonConvert.SerializeObject(item, Formatting.Indented, s_records));
        }

        public List<ulong> subscribed { get { return m_subscribed; } }

        // An item placed in the folder is one from then on.
        public SteamWorkshopItem Find(ulong id)
        {
            SteamWorkshopItem item;
            string folder = Path.Combine(root, id.ToString());
            if (m_items.TryGetValue(id, out item) || (!Directory.Exists(folder) && !File.Exists(folder + ".json")))
            {
                return item;
            }
            item = new SteamWorkshopItem { title = id.ToString(), folder = folder,
                visibility = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic };
            if (File.Exists(folder + ".json"))
            {
                JsonConvert.PopulateObject(File.ReadAllText(folder + ".json"), item, s_records);
            }
            item.publishedFileId = id;
            item.hasContent = Directory.Exists(folder);
            item.installed = item.hasContent && (item.installed || item.subscribed);
            m_items[id] = item;
            return item;
        }

        public SteamWorkshopItem Create(ulong owner, uint consumerApp)
        {
            // Items in the folder keep their ids.
            while (Find(m_nextId) != null)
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
            Save(item);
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
            Save(item);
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
            Save(item);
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

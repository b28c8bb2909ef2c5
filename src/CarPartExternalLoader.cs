using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Customization;
using UnityEngine;

// Reads workshop part packages: a folder with a manifest "car.xml" (the file the workshop manager looks for:
// <car><part type="" group="" prefab="relative to the folder" carId="" price=""/>...</car>) and the part files.
// Local packages (made by the player) live in <persistentDataPath>/CarParts/<package>; "pid.txt" there holds the
// workshop id once uploaded.
public static class CarPartExternalLoader
{
    public const string ManifestName = "car.xml";
    public const string LocalFolderName = "CarParts";
    public const string PidFileName = "pid.txt";

    // manifests read since the last CleanUp, by folder
    private static readonly Dictionary<string, string> s_manifests = new Dictionary<string, string>();

    public static string localPackagesPath
    {
        get { return Path.Combine(Application.persistentDataPath, LocalFolderName); }
    }

    // The package's parts with prefab paths inside the folder, or null when it has no readable manifest.
    public static List<CarPart> ReadPackage(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        if (!s_manifests.TryGetValue(path, out string text))
        {
            string manifest = Path.Combine(path, ManifestName);
            if (!File.Exists(manifest))
            {
                GameLog.Print(AlertLevel.Warning, "CarParts", "no " + ManifestName + " in package " + path);
                return null;
            }
            text = File.ReadAllText(manifest);
            s_manifests[path] = text;
        }
        var parts = new List<CarPart>();
        string folder = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        try
        {
            foreach (XElement node in XDocument.Parse(text).Root.Elements("part"))
            {
                string type = (string)node.Attribute("type");
                string prefab = Path.Combine(path, (string)node.Attribute("prefab") ?? "");
                if (string.IsNullOrEmpty(type) || !(Path.GetFullPath(prefab) + Path.DirectorySeparatorChar).StartsWith(folder))
                {
                    continue;
                }
                parts.Add(new CarPart
                {
                    type = type,
                    group = (string)node.Attribute("group") ?? "",
                    prefab = prefab,
                    carId = (int?)node.Attribute("carId") ?? 0,
                    price = (int?)node.Attribute("price") ?? 0
                });
            }
        }
        catch (Exception ex) when (ex is XmlException || ex is FormatException)
        {
            GameLog.Print(AlertLevel.Error, "CarParts", "bad manifest in package " + path + ": " + ex.Message);
            return null;
        }
        return parts;
    }

    // Imports every local package; one never uploaded gets a small local id.
    public static void LoadLocalPackages()
    {
        string root = localPackagesPath;
        if (!Directory.Exists(root))
        {
            return;
        }
        var folders = new List<string>(Directory.GetDirectories(root));
        folders.Sort(StringComparer.Ordinal);
        ulong localId = 1;
        foreach (string folder in folders)
        {
            ulong id = ReadPid(folder);
            if (id == 0)
            {
                while (CarPartDatabase.externalDatabases.ContainsKey(localId))
                {
                    localId++;
                }
                id = localId;
            }
            CarPartDatabase.ImportPackage(folder, id, true);
        }
    }

    // Drops the manifests kept from reading packages.
    public static void CleanUp()
    {
        s_manifests.Clear();
    }

    private static ulong ReadPid(string folder)
    {
        string file = Path.Combine(folder, PidFileName);
        if (!File.Exists(file))
        {
            return 0;
        }
        ulong id;
        return ulong.TryParse(File.ReadAllText(file).Trim(), out id) ? id : 0;
    }
}

using System.Collections.Generic;
using System.IO;

namespace Customization
{
    // Workshop packages: imported parts get ids after the database's, the same at every start (a car's saved look
    // and bought parts name them): the package id picks a block of ids, the part's place in its package the id in it.
    public static partial class CarPartDatabase
    {
        private const int FirstExternalId = 1000000;
        private const int PartsPerPackage = 100;
        private const int PackageBlocks = (int.MaxValue - FirstExternalId) / PartsPerPackage;

        // Adds a package's parts (the manifest in the package folder); a package imported again replaces its parts.
        public static void ImportExternalData(string path, ulong id)
        {
            ImportPackage(path, id, false);
        }

        internal static ExternalDatabase ImportPackage(string path, ulong id, bool isLocal)
        {
            EnsureLoaded();
            List<CarPart> parts = CarPartExternalLoader.ReadPackage(path);
            if (parts == null)
            {
                return null;
            }
            RemovePackage(id);
            var package = new ExternalDatabase { id = id, path = path, isLocal = isLocal };
            ulong block = id % PackageBlocks;
            if (isLocal)
            {
                // a local package keeps its ids when an upload gives it its workshop id: its folder name picks the block
                block = 0;
                foreach (char c in Path.GetFileName(path))
                {
                    block = (block * 31 + c) % PackageBlocks;
                }
            }
            // a block another package holds already passes to the next
            while (s_database.TryGetValue(FirstExternalId + (int)block * PartsPerPackage, out CarPart holder) && holder.packetid != id)
            {
                block = (block + 1) % PackageBlocks;
            }
            int nextId = FirstExternalId + (int)block * PartsPerPackage;
            foreach (CarPart part in parts)
            {
                part.id = nextId++;
                part.external = true;
                part.packetid = id;
                Add(part);
                package.parts.Add(part.id);
            }
            externalDatabases[id] = package;
            return package;
        }

        private static void RemovePackage(ulong id)
        {
            if (!externalDatabases.TryGetValue(id, out ExternalDatabase old))
            {
                return;
            }
            foreach (int partId in old.parts)
            {
                if (s_database.TryGetValue(partId, out CarPart part))
                {
                    s_database.Remove(partId);
                    s_ordered.Remove(part);
                }
            }
            externalDatabases.Remove(id);
        }

        // A local package got its workshop id (after its first upload).
        public static void ReplaceExternalID(ulong oldId, ulong newId)
        {
            if (oldId == newId || !externalDatabases.TryGetValue(oldId, out ExternalDatabase package))
            {
                return;
            }
            externalDatabases.Remove(oldId);
            package.id = newId;
            externalDatabases[newId] = package;
            foreach (int partId in package.parts)
            {
                if (s_database.TryGetValue(partId, out CarPart part))
                {
                    part.packetid = newId;
                }
            }
        }
    }
}

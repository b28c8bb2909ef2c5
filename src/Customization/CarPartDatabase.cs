using System.Collections.Generic;
using DB;
using DB.Meta;
using DI;
using GameOverlay;

namespace Customization
{
    // All car parts by id: the game database's CarPart records and the parts of loaded workshop packages.
    public static partial class CarPartDatabase
    {
        public const string WheelType = "wheel";

        // A loaded workshop package; local ones were made on this machine (they may be uploaded).
        public class ExternalDatabase
        {
            public ulong id;
            public string path = "";
            public bool isLocal;
            public List<int> parts = new List<int>();
        }

        private static Dictionary<int, CarPart> s_database;
        private static readonly List<CarPart> s_ordered = new List<CarPart>();

        public static readonly Dictionary<ulong, ExternalDatabase> externalDatabases = new Dictionary<ulong, ExternalDatabase>();

        public static Dictionary<int, CarPart> database
        {
            get
            {
                EnsureLoaded();
                return s_database;
            }
        }

        // Workshop packages can be imported once the base parts are loaded.
        public static bool isReadyForLoadExternals
        {
            get { return s_database != null; }
        }

        // Reads the parts from the game database, the local packages and the workshop packages waiting; downloaded ones stay.
        public static void Load()
        {
            var downloaded = new List<KeyValuePair<ExternalDatabase, List<CarPart>>>();
            foreach (ExternalDatabase package in externalDatabases.Values)
            {
                if (package.isLocal)
                {
                    continue;
                }
                var parts = new List<CarPart>();
                foreach (int id in package.parts)
                {
                    if (s_database.TryGetValue(id, out CarPart part))
                    {
                        parts.Add(part);
                    }
                }
                downloaded.Add(new KeyValuePair<ExternalDatabase, List<CarPart>>(package, parts));
            }

            s_database = new Dictionary<int, CarPart>();
            s_ordered.Clear();
            externalDatabases.Clear();
            BaseModel model = DependencyInjector.Resolve<BaseModel>();
            if (model == null)
            {
                GameLog.Print(AlertLevel.Error, "CarParts", "no game database: no car parts");
            }
            else
            {
                foreach (CarPart part in model.QueryAll<CarPart>())
                {
                    Add(part);
                }
            }
            foreach (KeyValuePair<ExternalDatabase, List<CarPart>> package in downloaded)
            {
                foreach (CarPart part in package.Value)
                {
                    Add(part);
                }
                externalDatabases[package.Key.id] = package.Key;
            }
            CarPartExternalLoader.LoadLocalPackages();
            // the workshop packages waiting for the base parts come in now (a saved look may name their parts)
            Overlay.instance?.UGC?.Flush();
        }

        private static void EnsureLoaded()
        {
            if (s_database == null)
            {
                Load();
            }
        }

        internal static void Add(CarPart part)
        {
            if (part == null)
            {
                return;
            }
            if (s_database.TryGetValue(part.id, out CarPart old))
            {
                s_ordered.Remove(old);
            }
            s_database[part.id] = part;
            s_ordered.Add(part);
        }

        public static CarPart GetPartById(int id)
        {
            EnsureLoaded();
            return s_database.TryGetValue(id, out CarPart part) ? part : null;
        }

        // Part categories of the scheme's car, in data order; a category whose slot a mounted part of another
        // category covers is left out.
        public static List<string> GetCategories(SlotScheme scheme)
        {
            EnsureLoaded();
            var result = new List<string>();
            foreach (CarPart part in s_ordered)
            {
                if (part.FitsCar(scheme.carId) && !result.Contains(part.type) && !scheme.IsCoveredByOther(part.type))
                {
                    result.Add(part.type);
                }
            }
            return result;
        }

        public static List<string> GetGroups(int carId, string type)
        {
            EnsureLoaded();
            var result = new List<string>();
            foreach (CarPart part in s_ordered)
            {
                if (part.FitsCar(carId) && part.type == type && !result.Contains(part.group))
                {
                    result.Add(part.group);
                }
            }
            return result;
        }

        public static List<CarPart> GetParts(SlotScheme scheme, string type, string group)
        {
            EnsureLoaded();
            var result = new List<CarPart>();
            foreach (CarPart part in s_ordered)
            {
                if (part.FitsCar(scheme.carId) && part.type == type && part.group == group)
                {
                    result.Add(part);
                }
            }
            return result;
        }

        // The stock part of a slot for the car (null when the car has none).
        public static CarPart GetDefaultPart(int carId, string type)
        {
            EnsureLoaded();
            foreach (CarPart part in s_ordered)
            {
                if (part.isDefault && part.type == type && part.FitsCar(carId))
                {
                    return part;
                }
            }
            return null;
        }

        // The car comes with an installed DLC (or the subscription) that includes it.
        public static bool IsCarUnlockedByDLC(int carId)
        {
            BaseModel model = DependencyInjector.Resolve<BaseModel>();
            PlayerCar car = model != null ? model.GetById<PlayerCar>(carId) : null;
            return car != null && car.dlcCode != DLCCode.NONE && Overlay.instance != null && Overlay.instance.IsDLCInstalled(car.dlcCode);
        }

        // The car has body kits (wide bodies).
        public static bool IsCarHaveBodies(int carId)
        {
            EnsureLoaded();
            foreach (CarPart part in s_ordered)
            {
                if (part.type == "chassis" && !part.isDefault && part.FitsCar(carId))
                {
                    return true;
                }
            }
            return false;
        }
    }
}

using System.Collections.Generic;
using System.Globalization;
using System.Text;
using DB;
using DB.Meta;
using DI;
using LocalCaching.Model;
using PelvaLix;
using UnityEngine;

namespace LocalCaching.Manager
{
    // Spec sheets of a car's setups, measured on the physics car the factory builds (with the player's dyno
    // tuning of each setup). Kept per car until the tuning of one of its setups changes.
    public static class CarProfileCacheManager
    {
        private const float KmhPerMps = 3.6f;
        private const float Speed100Kmh = 100f / 3.6f;

        private class Entry
        {
            public string tuning;
            public List<CarProfileProxy> profiles;
        }

        private static readonly Dictionary<int, Entry> s_cache = new Dictionary<int, Entry>();

        // The car's setups sorted by `sort` (a new list each call; the proxies are shared).
        public static List<CarProfileProxy> GetProfileList(BaseModel db, PlayerCarFactory factory, int carId)
        {
            if (db == null)
            {
                return new List<CarProfileProxy>();
            }
            List<PlayerCarProfile> setups = db.QueryRecordsByColumnValue<PlayerCarProfile>("carId", carId, x => x.carId == carId);
            setups.Sort((a, b) => a.sort != b.sort ? a.sort.CompareTo(b.sort) : a.id.CompareTo(b.id));

            string tuning = TuningKey(setups);
            if (s_cache.TryGetValue(carId, out Entry entry) && entry.tuning == tuning)
            {
                return new List<CarProfileProxy>(entry.profiles);
            }

            var profiles = new List<CarProfileProxy>();
            foreach (PlayerCarProfile setup in setups)
            {
                profiles.Add(Measure(factory, carId, setup));
            }
            s_cache[carId] = new Entry { tuning = tuning, profiles = profiles };
            return new List<CarProfileProxy>(profiles);
        }

        private static CarProfileProxy Measure(PlayerCarFactory factory, int carId, PlayerCarProfile setup)
        {
            var proxy = new CarProfileProxy
            {
                id = setup.id,
                carId = carId,
                name = setup.name,
                cost = setup.cost,
                sort = setup.sort,
                dyno = setup.dynoInfo,
                accelTo100kmh = 0f.ToString("F1", CultureInfo.CurrentCulture)
            };
            RaceCar car = factory != null ? factory.CreateRaceCar(carId, setup.id, null) : null;
            if (car == null || car.carX == null)
            {
                GameLog.Print(AlertLevel.Error, "CarProfileCache", "no physics car for car " + carId + " setup " + setup.id);
                if (car != null)
                {
                    Object.DestroyImmediate(car.gameObject);
                }
                return proxy;
            }
            try
            {
                Car physics = car.carX;
                physics.CalcMaxPowerMaxTorque(out float power, out float powerRpm, out float torque, out float torqueRpm);
                proxy.maxPower = Mathf.RoundToInt(power);
                proxy.maxPowerRPM = Mathf.RoundToInt(powerRpm);
                proxy.maxTorque = Mathf.RoundToInt(torque);
                proxy.maxTorqueRPM = Mathf.RoundToInt(torqueRpm);
                proxy.topSpeed = Mathf.RoundToInt(physics.CalcTopSpeed() * KmhPerMps);
                proxy.accelTo100kmh = physics.CalcAccelTime(0f, Speed100Kmh).ToString("F1", CultureInfo.CurrentCulture);

                var desc = new CarDesc();
                physics.GetCarDesc(ref desc);
                proxy.weight = Mathf.RoundToInt(desc.weight.mass);
                proxy.transmission = "transmission_" + desc.transmission.gearType.ToString().ToLowerInvariant();
            }
            finally
            {
                Object.DestroyImmediate(car.gameObject);
            }
            return proxy;
        }

        // What the measured cars depend on besides the database: the player's tuning of each setup.
        private static string TuningKey(List<PlayerCarProfile> setups)
        {
            GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
            var key = new StringBuilder();
            foreach (PlayerCarProfile setup in setups)
            {
                key.Append(setup.id).Append(':');
                if (prefs == null || prefs.carSettings == null)
                {
                    continue;
                }
                var values = prefs.carSettings.GetProfileInfo(setup.id).values;
                var names = new List<string>(values.Keys);
                names.Sort(System.StringComparer.Ordinal);
                foreach (string name in names)
                {
                    key.Append(name).Append('=').Append(values[name].ToString("R", CultureInfo.InvariantCulture)).Append(',');
                }
                key.Append(';');
            }
            return key.ToString();
        }
    }
}

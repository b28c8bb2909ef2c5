/*
 * Tracks which cars, car profiles, tracks and per-car parts are unlocked by storing the ids of
 * available items in sets, so an id missing from a set reads as locked. The constructor resolves
 * the game database and prefs through the injector and seeds the sets from each item's
 * defaultLocked flag. PostLoad then adds any item that is not default-locked but is missing from
 * the loaded data. Lock queries let a free-content DLC, per-item DLC codes, gameplay events and
 * the gold DLC decide before the sets are checked. A cached best coins factor is cleared by
 * car-lock changes, bulk overwrites and merges, UnlockAll and Reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameOverlay;
using DB;
using DB.Meta;
using DI;
using System.Xml.Schema;

namespace PrefsModels
{
    public class LocksModel : BasePrefsModel
    {
        /// <summary>
        /// Holds the ids of the unlocked parts of one car.
        /// </summary>
        public class CarLocksDescriptor
        {
            public HashSet<int> parts = new HashSet<int>();
        }
        
        /// <summary>
        /// Keyed by car id. Entries are made lazily by GetLocksDescriptor, so even a part-lock
        /// query adds an empty entry.
        /// </summary>
        public Dictionary<int, CarLocksDescriptor> carLocks = new Dictionary<int, CarLocksDescriptor>();
        /// <summary>
        /// Membership means unlocked; GetLock treats an absent id as locked.
        /// </summary>
        public HashSet<int> availableCars = new HashSet<int>();
        public HashSet<int> availableTracks = new HashSet<int>();
        public HashSet<int> availableProfiles = new HashSet<int>();

        private bool m_isOldCarsRestored;

        private BaseModel m_model;
        private GamePrefs m_prefs;

        /// <summary>
        /// Valid only while m_factorIsActual is true.
        /// </summary>
        private float m_lastFactor;
        private bool m_factorIsActual;

        public bool isOldCarsRestored
        {
            get
            {
                return m_isOldCarsRestored;
            }
            set
            {
                m_isOldCarsRestored = value;
                Save();
            }
        }

        public LocksModel()
        {
            m_isOldCarsRestored = false;

            m_model = DI.DependencyInjector.Resolve<BaseModel>();
            m_prefs = DI.DependencyInjector.Resolve<GamePrefs>();
            carLocks.Clear();

            // SetLockAndSave removes default-locked ids and adds the rest, calling Save once for
            // every car, profile and track.
            foreach (var car in m_model.QueryAll<PlayerCar>())
            {
                SetLockAndSave(availableCars, car.id, car.defaultLocked);
            }

            foreach (var profile in m_model.QueryAll<PlayerCarProfile>())
            {
                SetLockAndSave(availableProfiles, profile.id, profile.defaultLocked);
            }

            foreach (var track in m_model.QueryAll<Track>())
            {
                SetLockAndSave(availableTracks, track.id, track.defaultLocked);
            }

        }

        public override void Reset()
        {
            // Cleared before the base reset so the next GetCarCurrentCoinsFactor call recomputes.
            m_factorIsActual = false;
            base.Reset();
        }

        /// <summary>
        /// Returns the highest coinsFactor among enabled cars that GetCarLockState reports
        /// unlocked, never below 1. With unlocked factors 1.2 and 1.5 and a locked 2.0 the result
        /// is 1.5; if every factor is below 1 it is 1. The result stays cached until one of the
        /// methods that clears m_factorIsActual runs.
        /// </summary>
        public float GetCarCurrentCoinsFactor()
        {
            if (m_factorIsActual)
            {
                return m_lastFactor;
            }

            m_lastFactor = 1f;

            foreach (var car in m_model.QueryAll<PlayerCar>())
            {
                float factor = car.coinsFactor;
                if (car.enabled && factor > m_lastFactor && !GetCarLockState(car.id))
                {
                    m_lastFactor = factor;
                }
            }

            m_factorIsActual = true;
            return m_lastFactor;
        }

        /// <summary>
        /// Returns null when lastCarId matches no car or matches a disabled one.
        /// </summary>
        public string GetCurrentCarName()
        {
            foreach (var car in m_model.QueryAll<PlayerCar>())
            {
                if (car.enabled && car.id == m_prefs.globals.lastCarId)
                {
                    return car.name;
                }
            }
            return null;
        }

        public PlayerCar GetCurrentCarMeta()
        {
            foreach (var car in m_model.QueryAll<PlayerCar>())
            {
                if (car.enabled && car.id == m_prefs.globals.lastCarId)
                {
                    return car;
                }
            }
            return null;
        }

        public override void PostLoad()
        {
            ApplyDefaultLockedFix(true);
        }

        /// <summary>
        /// Returns true for a reserve of another type; otherwise all three id sets and the per-car
        /// part sets must match.
        /// </summary>
        protected override bool CompareRecovePrefs(BasePrefsModel reserveModel)
        {
            LocksModel reserve = reserveModel as LocksModel;
            if (reserve == null)
            {
                return true;
            }

            return availableCars.SetEquals(reserve.availableCars)
                && availableProfiles.SetEquals(reserve.availableProfiles)
                && availableTracks.SetEquals(reserve.availableTracks)
                && CarLocksEqual(carLocks, reserve.carLocks);
        }

        /// <summary>
        /// Keys must match exactly, so an empty descriptor present in only one map makes them
        /// unequal. For example, car 5 with no parts in a but absent from b returns false.
        /// </summary>
        private static bool CarLocksEqual(Dictionary<int, CarLocksDescriptor> a, Dictionary<int, CarLocksDescriptor> b)
        {
            if (a.Count != b.Count)
            {
                return false;
            }

            foreach (var key_val in a)
            {
                CarLocksDescriptor other;
                if (!b.TryGetValue(key_val.Key, out other) || !key_val.Value.parts.SetEquals(other.parts))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Counts the cars with at least one unlocked part whose database type is "chassis". The
        /// break makes a car with two such parts count once, and part ids missing from the database
        /// are skipped.
        /// </summary>
        public void ApplyStylishDriftAchievements()
        {
            var tuneParts = Customization.CarPartDatabase.database;
            int customizedCarsCount = 0;

            foreach (var key_val in carLocks)
            {
                foreach (var part in key_val.Value.parts)
                {
                    Customization.CarPart tmpCarPart;
                    if (tuneParts.TryGetValue(part, out tmpCarPart)
                        && tmpCarPart != null
                        && tmpCarPart.type == "chassis")
                    {
                        customizedCarsCount += 1;
                        break;
                    }
                }
            }

            StatsManager.SetStat(StatsManager.EStats.StylishDrift, customizedCarsCount);
        }

        /// <summary>
        /// A state of true means locked, so the id is removed. Save runs even when the set did not
        /// change.
        /// </summary>
        private void SetLockAndSave(HashSet<int> @set, int id, bool state)
        {
            if (state)
            {
                @set.Remove(id);
            }
            else
            {
                @set.Add(id);
            }

            Save();
        }

        private bool GetLock(HashSet<int> @set, int id)
        {
            // When the overlay is ready and the free-content DLC is installed, every query that
            // goes through GetLock reports unlocked.
            if(Overlay.IsReady() && Overlay.instance.IsDLCInstalled(DLCCode.FreeContent))
            {
                return false;
            }

            return !@set.Contains(id);
        }

        /// <summary>
        /// Creates and stores an empty descriptor when none exists; this changes carLocks but does
        /// not call Save.
        /// </summary>
        private CarLocksDescriptor GetLocksDescriptor(int carId)
        {
            CarLocksDescriptor desc;

            if (!carLocks.TryGetValue(carId, out desc))
            {
                desc = new CarLocksDescriptor();
                carLocks.Add(carId, desc);
            }

            return desc;
        }

        public void SetTrackLockState(int trackID, bool lockState)
        {
            SetLockAndSave(availableTracks, trackID, lockState);
        }

        public bool IsTrackUnlockedByDLC (int trackID)
        {
            Track meta = m_model.GetById<Track>(trackID);
            // True only for a track that has a DLC code and whose DLC is installed.
            return meta != null && meta.dlcCode != DLCCode.NONE && Overlay.instance.IsDLCInstalled(meta.dlcCode);
        }

        public bool GetTrackLockState(int trackID)
        {
            if (IsTrackUnlockedByDLC (trackID))
                return false;
            
            return GetLock(availableTracks, trackID);
        }

        /// <summary>
        /// Car locks feed the coins factor, so the cache must be cleared.
        /// </summary>
        public void SetCarLockState(int carID, bool lockState)
        {
            m_factorIsActual = false;

            SetLockAndSave(availableCars, carID, lockState);
        }

        /// <summary>
        /// Checks in order: the part database's DLC unlock, then the car's gameplay event, then its
        /// own DLC code, then the gold DLC, and only then the available set. An event code or DLC
        /// code decides the result outright, so such a car can read as locked even if its id is in
        /// the set.
        /// </summary>
        public bool GetCarLockState(int carID)
        {
            if(Customization.CarPartDatabase.IsCarUnlockedByDLC(carID))
            {
                return false;
            }

            PlayerCar car = m_model.GetById<PlayerCar>(carID);

            if (car != null)
            {
                if (car.eventCode != GameEventCode.Unknown)
                {
                    GameplayEvents events = Singleton<GameplayEvents>.instance;
                    return !events.IsContentAvailable (car.eventCode);
                }

                if (car.dlcCode != DLCCode.NONE) {
                  return !Overlay.instance.IsDLCInstalled (car.dlcCode);
                }

                // Use gold DLC
                if (Mathf.RoundToInt(car.coinsFactor) == 1 && Overlay.instance.IsDLCInstalled(DLCCode.Gold))
                {
                    return false;
                }
            }

            return GetLock(availableCars, carID);
        }

        public void SetProfileLockState(int profileID, bool lockState)
        {
            SetLockAndSave(availableProfiles, profileID, lockState);
        }

        public bool GetProfileLockState(int profileID)
        {
            return GetLock(availableProfiles, profileID);
        }

        /// <summary>
        /// Part locks are kept per car, and the descriptor is created on first use.
        /// </summary>
        public void SetCarPartLockState(int carId, int partId, bool lockState)
        {
            var desc = GetLocksDescriptor(carId);

            SetLockAndSave(desc.parts, partId, lockState);
        }

        public bool GetCarPartLockState(int carId, int partId)
        {
            var desc = GetLocksDescriptor(carId);

            return GetLock(desc.parts, partId);
        }

        /// <summary>
        /// Counts only default-locked cars that now read as unlocked, so cars available from the
        /// start are left out.
        /// </summary>
        public int GetUnlockedCarsCount()
        {
            return m_model.QueryAll<PlayerCar>().Reduce(
                0,
                (item, counter) => counter + (item.defaultLocked && !GetCarLockState(item.id) ? 1 : 0)
            );
        }

        /// <summary>
        /// all counts enabled cars; unlocked counts enabled cars that GetCarLockState reports
        /// unlocked, so DLC and event overrides are included.
        /// </summary>
        public void GetAvailableAndAllCarsCount(out int unlocked, out int all)
        {
            List<PlayerCar> carsMeta = m_model.QueryAll<PlayerCar>();

            all = carsMeta.Reduce(
                0,
                (item, counter) => counter + (item.enabled ? 1 : 0)
            );

            unlocked = carsMeta.Reduce(
                0,
                (item, counter) => counter + (item.enabled && !GetCarLockState(item.id) ? 1 : 0)
            );
        }

        /// <summary>
        /// Reads the set directly, so the DLC override in GetLock does not apply here.
        /// </summary>
        public int GetUnlockedProfilesCount()
        {
            return m_model.QueryAll<PlayerCarProfile>().Reduce(
                0,
                (item, counter) => counter + (item.defaultLocked && availableProfiles.Contains(item.id) ? 1 : 0)
            );
        }

        public int GetUnlockedTracksCount()
        {
            return m_model.QueryAll<Track>().Reduce(
                0,
                (item, counter) => counter + (item.defaultLocked && availableTracks.Contains(item.id) ? 1 : 0)
            );
        }

        /// <summary>
        /// all counts enabled, non-hidden tracks. unlocked also requires the id to be in the set
        /// and requiredLevel to be no higher than the player's level, so a level 7 track at level 5
        /// counts only toward all.
        /// </summary>
        public void GetAvailableAndAllTracksCount(out int unlocked, out int all)
        {
            List<Track> tracksMeta = m_model.QueryAll<Track>();

            all = tracksMeta.Reduce(
                0,
                (item, counter) => counter + (item.enabled && !item.hidden ? 1 : 0)
            );

            int level = m_prefs.playerProfile.level;

            unlocked = tracksMeta.Reduce(
                0,
                (item, counter) => counter + (availableTracks.Contains(item.id) && item.enabled && !item.hidden && item.requiredLevel <= level ? 1 : 0)
            );
        }

        /// <summary>
        /// Adds every id but does not call Save itself.
        /// </summary>
        public void UnlockAll()
        {
            m_factorIsActual = false;

            UnlockAll<PlayerCar>(availableCars);
            UnlockAll<PlayerCarProfile>(availableProfiles);
            UnlockAll<Track>(availableTracks);
        }

        public void UnlockAll<T>(HashSet<int> @set) where T : class, IDBMeta, new()

        {
            foreach (var item in m_model.QueryAll<T>())
            {
                @set.Add(item.id);
            }
        }

        /// <summary>
        /// Car parts are unlocked for the last selected car. Colour unlock types are accepted
        /// without changing anything, and any other type throws.
        /// </summary>
        public void RecordUnlock (TransactionManager.UnlockType type, int unlockedItemId)
        {
            switch (type) {
            case TransactionManager.UnlockType.Car:
                SetCarLockState (unlockedItemId, false);
                break;
            case TransactionManager.UnlockType.Profile:
                SetProfileLockState(unlockedItemId, false);
                    break;
            case TransactionManager.UnlockType.Track:
                    SetTrackLockState(unlockedItemId, false);
                    break;
            case TransactionManager.UnlockType.CarPart:
                SetCarPartLockState(m_prefs.globals.lastCarId, unlockedItemId, false);
                    break;
            case TransactionManager.UnlockType.CarColor:
                case TransactionManager.UnlockType.WheelRimColor:
                case TransactionManager.UnlockType.WheelSpokeColor:
                case TransactionManager.UnlockType.SmokeColor:
                case TransactionManager.UnlockType.GlassColor:
                    break;
            default:
                    throw new Exception("Unsupported unlock type: " + type);
            }
        }

        /// <summary>
        /// Replaces the whole set for a car, profile or track type; GetByType throws for other
        /// types before anything is cleared.
        /// </summary>
        public void OverwriteLocks (TransactionManager.UnlockType type, IEnumerable<int> unlockedIds)
        {
            m_factorIsActual = false;

            OverwriteLocks (GetByType (type), unlockedIds);

            Save();
        }

        #region Car Locks Handling

        /// <summary>
        /// Only adds part ids and never removes any, then saves.
        /// </summary>
        public void MergeCarLocks(Dictionary<int, CarLocksDescriptor> locks)
        {
            CarLocksDescriptor @lock = null;
            foreach (var key_val in locks)
            {
                if (!carLocks.TryGetValue(key_val.Key, out @lock))
                {
                    @lock = new CarLocksDescriptor();
                    carLocks.Add(key_val.Key, @lock);
                }

                @lock.parts.UnionWith(key_val.Value.parts);
            }

            Save();
        }

        #endregion

        /// <summary>
        /// Adds the ids to the existing set; a null list adds nothing, but Save still runs.
        /// </summary>
        public void MergeLocks(TransactionManager.UnlockType type, IEnumerable<int> unlockedIds)
        {
            m_factorIsActual = false;

            MergeLocks(GetByType(type), unlockedIds);

            Save();
        }

        /// <summary>
        /// Adds each item that is not default-locked but missing from its set. Save and the warning
        /// happen only if at least one id was added; for example, 2 cars and 0 profiles or tracks
        /// gives one save and one log line.
        /// </summary>
        public void ApplyDefaultLockedFix(bool isStartup)
        {
            int carCount = 0;

            foreach (var car in m_model.QueryAll<PlayerCar>())
            {
                if(!car.defaultLocked && !availableCars.Contains(car.id))
                {
                    availableCars.Add(car.id);
                    carCount += 1;
                }
            }

            int profileCount = 0;

            foreach (var profile in m_model.QueryAll<PlayerCarProfile>())
            {
                if(!profile.defaultLocked && !availableProfiles.Contains(profile.id))
                {
                    availableProfiles.Add(profile.id);
                    profileCount += 1;
                }
            }

            int trackCount = 0;

            foreach (var track in m_model.QueryAll<Track>())
            {
                if(!track.defaultLocked && !availableTracks.Contains(track.id))
                {
                    availableTracks.Add(track.id);
                    trackCount += 1;
                }
            }

            if(carCount > 0 || profileCount > 0 || trackCount > 0)
            {
                Save();
                GameLog.Print (AlertLevel.Warning, "Prefs", string.Format ("Found default locked Error cars - {0}, profiles - {1}, tracks - {2}", carCount, profileCount, trackCount), null);
            }

        }

        private HashSet<int> GetByType (TransactionManager.UnlockType type)
        {
            switch (type) {
                case TransactionManager.UnlockType.Car:
                    return availableCars;
                case TransactionManager.UnlockType.Profile:
                    return availableProfiles;
                case TransactionManager.UnlockType.Track:
                    return availableTracks;
                default:
                    throw new Exception ("Unsupported unlock type: " + type);
            }
        }

        /// <summary>
        /// Counts default-locked items of type T whose id is in the given set.
        /// </summary>
        private int GetUnlockedCount<T> (HashSet<int> set) where T : CarVisualTuningMeta, new()
        {
            return m_model.QueryAll<T> ().Reduce(
                0, 
                (item, counter) => counter + (item.defaultLocked && set.Contains (item.id) ? 1 : 0)
            );
        }

        private void OverwriteLocks (HashSet<int> set, IEnumerable<int> unlockedIds)
        {
            // The set is cleared before the null check, so a null list leaves it empty.
            set.Clear ();
            if (unlockedIds != null) {
                set.UnionWith (unlockedIds);
            }
        }

        private void MergeLocks (HashSet<int> set, IEnumerable<int> unlockedIds)
        {
            if (unlockedIds != null)
            {
                set.UnionWith(unlockedIds);
            }
        }
    }
}

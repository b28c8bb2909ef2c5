using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DB.Meta;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DB
{
    // The game database: records read from every Resources/DB/*.json file (one file per area).
    // A file is an object whose keys are record type names ("PlayerCar" or the full name) and whose values are
    // arrays of records (or one object for single records such as GlobalGameSettings). Files are read in name
    // order; a record whose type and id are already known is merged: the later file sets only the fields it names.
    [SimpleJSON.JsonIgnore]
    public class BaseModel
    {
        private readonly Dictionary<string, List<KeyValuePair<string, JObject>>> m_sections =
            new Dictionary<string, List<KeyValuePair<string, JObject>>>();
        private readonly Dictionary<Type, IList> m_records = new Dictionary<Type, IList>();
        private readonly Dictionary<Type, Dictionary<int, object>> m_byId = new Dictionary<Type, Dictionary<int, object>>();
        private readonly Dictionary<string, FieldInfo> m_columns = new Dictionary<string, FieldInfo>();

        public static string defaultDirectory
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources", "DB"); }
        }

        public BaseModel() : this(defaultDirectory)
        {
        }

        public BaseModel(string directory)
        {
            if (!Directory.Exists(directory))
            {
                GameLog.Print(AlertLevel.Error, "DB", "Database folder not found: " + directory);
                return;
            }
            var files = new List<string>(Directory.GetFiles(directory, "*.json"));
            files.Sort(StringComparer.Ordinal);
            foreach (string file in files)
            {
                ReadFile(file);
            }
        }

        private void ReadFile(string file)
        {
            string name = Path.GetFileName(file);
            JObject root;
            try
            {
                root = JObject.Parse(File.ReadAllText(file));
            }
            catch (JsonException ex)
            {
                throw new InvalidDataException("Database file " + name + " is not valid JSON: " + ex.Message, ex);
            }
            foreach (KeyValuePair<string, JToken> section in root)
            {
                if (!m_sections.TryGetValue(section.Key, out var list))
                {
                    list = new List<KeyValuePair<string, JObject>>();
                    m_sections.Add(section.Key, list);
                }
                if (section.Value is JArray array)
                {
                    foreach (JToken item in array)
                    {
                        if (!(item is JObject record))
                        {
                            throw new InvalidDataException(name + ": " + section.Key + " holds a value that is not a record");
                        }
                        list.Add(new KeyValuePair<string, JObject>(name, record));
                    }
                }
                else if (section.Value is JObject single)
                {
                    list.Add(new KeyValuePair<string, JObject>(name, single));
                }
                else
                {
                    throw new InvalidDataException(name + ": " + section.Key + " must be an array of records or one record");
                }
            }
        }

        private List<T> Records<T>() where T : class
        {
            if (m_records.TryGetValue(typeof(T), out IList cached))
            {
                return (List<T>)cached;
            }
            var records = new List<T>();
            var byId = new Dictionary<int, object>();
            T single = null;
            foreach (KeyValuePair<string, JObject> source in Sources(typeof(T)))
            {
                try
                {
                    JToken idToken = source.Value["id"];
                    if (idToken != null && byId.TryGetValue((int)idToken, out object existing))
                    {
                        Populate(source.Value, existing);
                        continue;
                    }
                    if (idToken == null && single != null && !typeof(IDBMeta).IsAssignableFrom(typeof(T)))
                    {
                        Populate(source.Value, single);
                        continue;
                    }
                    var record = source.Value.ToObject<T>(DBJson.serializer);
                    records.Add(record);
                    if (record is IDBMeta meta)
                    {
                        byId[meta.id] = record;
                    }
                    else if (single == null)
                    {
                        single = record;
                    }
                }
                catch (JsonException ex)
                {
                    throw new InvalidDataException("Database file " + source.Key + ", " + typeof(T).Name + ": " + ex.Message, ex);
                }
            }
            m_records[typeof(T)] = records;
            m_byId[typeof(T)] = byId;
            return records;
        }

        private IEnumerable<KeyValuePair<string, JObject>> Sources(Type type)
        {
            var found = new List<KeyValuePair<string, JObject>>();
            if (m_sections.TryGetValue(type.Name, out var byName))
            {
                found.AddRange(byName);
            }
            if (type.FullName != type.Name && m_sections.TryGetValue(type.FullName, out var byFullName))
            {
                found.AddRange(byFullName);
            }
            // keep file order across both spellings (a stable sort: records keep their order within a file)
            return found.OrderBy(x => x.Key, StringComparer.Ordinal);
        }

        private static void Populate(JObject source, object target)
        {
            using (JsonReader reader = source.CreateReader())
            {
                DBJson.serializer.Populate(reader, target);
            }
        }

        public T GetById<T>(int id) where T : class, IDBMeta
        {
            Records<T>();
            return m_byId[typeof(T)].TryGetValue(id, out object record) ? (T)record : null;
        }

        public List<T> QueryAll<T>() where T : class
        {
            return new List<T>(Records<T>());
        }

        public T GetSingle<T>() where T : class
        {
            List<T> records = Records<T>();
            if (records.Count == 0)
            {
                GameLog.Print(AlertLevel.Error, "DB", "No " + typeof(T).Name + " record in the database");
                return null;
            }
            return records[0];
        }

        // Records whose field `column` equals `value` and that pass `predicate` (either may be left out).
        public List<T> QueryRecordsByColumnValue<T>(string column, object value, Predicate<T> predicate) where T : class
        {
            FieldInfo field = string.IsNullOrEmpty(column) ? null : Column(typeof(T), column);
            var result = new List<T>();
            foreach (T record in Records<T>())
            {
                if (field != null && !ColumnEquals(field.GetValue(record), value))
                {
                    continue;
                }
                if (predicate != null && !predicate(record))
                {
                    continue;
                }
                result.Add(record);
            }
            return result;
        }

        public string GetNameById<T>(int id) where T : class, IDBMeta
        {
            T record = GetById<T>(id);
            if (record == null)
            {
                return null;
            }
            FieldInfo field = Column(typeof(T), "name");
            return field != null ? field.GetValue(record) as string : null;
        }

        // The cup norm of a car setup on a track in a mode; falls back to the car's norm, then the track's norm.
        public RaceResultNorm GetNorms(int carId, int profileId, int trackId, RaceMode mode)
        {
            RaceResultNorm carNorm = null;
            RaceResultNorm trackNorm = null;
            foreach (RaceResultNorm norm in Records<RaceResultNorm>())
            {
                if (norm.trackId != trackId || norm.raceMode != mode)
                {
                    continue;
                }
                if (norm.carId == carId && norm.profileId == profileId)
                {
                    return norm;
                }
                if (norm.carId == carId && norm.profileId == 0)
                {
                    carNorm = norm;
                }
                else if (norm.carId == 0 && norm.profileId == 0)
                {
                    trackNorm = norm;
                }
            }
            return carNorm ?? trackNorm;
        }

        private FieldInfo Column(Type type, string column)
        {
            string key = type.FullName + "." + column;
            if (!m_columns.TryGetValue(key, out FieldInfo field))
            {
                field = type.GetField(column, BindingFlags.Instance | BindingFlags.Public);
                if (field == null)
                {
                    GameLog.Print(AlertLevel.Error, "DB", type.Name + " has no column " + column);
                }
                m_columns[key] = field;
            }
            return field;
        }

        private static bool ColumnEquals(object fieldValue, object value)
        {
            if (fieldValue == null || value == null)
            {
                return fieldValue == null && value == null;
            }
            if (fieldValue.GetType() == value.GetType())
            {
                return fieldValue.Equals(value);
            }
            try
            {
                Type type = fieldValue.GetType();
                object converted = type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
                return fieldValue.Equals(converted);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using SimpleJSON;
using SyncMultiplayer;
using UnityEngine;
using VinylSystem;

// Byte forms of game data: JSON (prefs, remote storage), gzip, and the binary packets of the network code
// (little-endian floats/ints, see each method for its layout).
public static class CustomTypes
{
    private const byte CAR_VS_VERSION = 1;
    private const byte CAR_PROFILE_VERSION = 1;
    public const int CARX_INPUT_CONTROLS_SIZE = 4 + 4 + 1 + 1 + 4 + 4 + 12 + 16 + 12 + 12;

    // UTF-8 JSON of the object's bound fields (SimpleJSON rules).
    public static byte[] SerializeByJSON(object obj)
    {
        return Encoding.UTF8.GetBytes(JSON.Serialize(obj));
    }

    // Reads UTF-8 JSON, or gzip-compressed JSON as written by Zip.
    public static T DeserializeByJSON<T>(byte[] bytes)
    {
        if (bytes == null || bytes.Length == 0)
        {
            return default(T);
        }
        string json = IsZipped(bytes) ? Unzip(bytes) : Encoding.UTF8.GetString(bytes);
        return JSON.Parse<T>(json);
    }

    public static byte[] Zip(string text)
    {
        byte[] raw = Encoding.UTF8.GetBytes(text ?? "");
        using (var output = new MemoryStream())
        {
            using (var gzip = new GZipStream(output, CompressionLevel.Optimal, true))
            {
                gzip.Write(raw, 0, raw.Length);
            }
            return output.ToArray();
        }
    }

    public static string Unzip(byte[] bytes)
    {
        using (var input = new MemoryStream(bytes))
        using (var gzip = new GZipStream(input, CompressionMode.Decompress))
        using (var reader = new StreamReader(gzip, Encoding.UTF8))
        {
            return reader.ReadToEnd();
        }
    }

    private static bool IsZipped(byte[] bytes)
    {
        return bytes.Length > 2 && bytes[0] == 0x1F && bytes[1] == 0x8B;
    }

    // 12 bytes: x, y, z.
    public static byte[] SerializeVector3(Vector3 v)
    {
        var bytes = new byte[12];
        WriteVector3(bytes, 0, v);
        return bytes;
    }

    public static Vector3 DeserializeVector3(byte[] bytes, int offset)
    {
        return new Vector3(BitConverter.ToSingle(bytes, offset), BitConverter.ToSingle(bytes, offset + 4), BitConverter.ToSingle(bytes, offset + 8));
    }

    // 16 bytes: x, y, z, w.
    public static byte[] SerializeQuaternion(Quaternion q)
    {
        var bytes = new byte[16];
        WriteQuaternion(bytes, 0, q);
        return bytes;
    }

    public static Quaternion DeserializeQuaternion(byte[] bytes, int offset)
    {
        return new Quaternion(BitConverter.ToSingle(bytes, offset), BitConverter.ToSingle(bytes, offset + 4),
            BitConverter.ToSingle(bytes, offset + 8), BitConverter.ToSingle(bytes, offset + 12));
    }

    // Controls and motion of a car, CARX_INPUT_CONTROLS_SIZE bytes: accelerate f, brake f, gear (signed byte),
    // flares (byte), handbrake f, steer f, position 3f, rotation 4f, velocity 3f, angular velocity 3f.
    // No car: zeros with a NaN position (receivers skip the frame).
    public static byte[] SerializeCarxInputControls(RaceCar car)
    {
        var bytes = new byte[CARX_INPUT_CONTROLS_SIZE];
        if (car == null || car.carX == null)
        {
            WriteVector3(bytes, 18, new Vector3(float.NaN, float.NaN, float.NaN));
            WriteQuaternion(bytes, 30, Quaternion.identity);
            return bytes;
        }
        var carX = car.carX;
        WriteFloat(bytes, 0, carX.accelerate);
        WriteFloat(bytes, 4, carX.brake);
        bytes[8] = (byte)(sbyte)Mathf.Clamp(carX.gear, sbyte.MinValue, sbyte.MaxValue);
        bytes[9] = (byte)(car.flares ? 1 : 0);
        WriteFloat(bytes, 10, carX.handbrake);
        WriteFloat(bytes, 14, carX.GetSteer());
        WriteVector3(bytes, 18, car.transform.position);
        WriteQuaternion(bytes, 30, car.transform.rotation);
        WriteVector3(bytes, 46, carX.velocity);
        WriteVector3(bytes, 58, carX.angularVelocity);
        return bytes;
    }

    public static PosDataFrame DeserializeCarxInputControls(byte[] bytes)
    {
        var frame = new PosDataFrame();
        if (bytes == null || bytes.Length < CARX_INPUT_CONTROLS_SIZE)
        {
            frame.position = new Vector3(float.NaN, float.NaN, float.NaN);
            frame.rotation = Quaternion.identity;
            return frame;
        }
        frame.accelerate = BitConverter.ToSingle(bytes, 0);
        frame.brake = BitConverter.ToSingle(bytes, 4);
        frame.gear = bytes[8];
        frame.flares = bytes[9] != 0;
        frame.handbrake = BitConverter.ToSingle(bytes, 10);
        frame.steer = BitConverter.ToSingle(bytes, 14);
        frame.position = DeserializeVector3(bytes, 18);
        frame.rotation = DeserializeQuaternion(bytes, 30);
        frame.velocity = DeserializeVector3(bytes, 46);
        frame.angularVelocity = DeserializeVector3(bytes, 58);
        return frame;
    }

    // Version byte, parts, network parts, wheels, flags, colour ids and colours (each nullable value has a
    // presence byte), vinyl preset id, vinyl layers as JSON.
    public static byte[] SerializeCarVS(CarVisualManager.VisualSettings vs)
    {
        using (var stream = new MemoryStream())
        using (var w = new BinaryWriter(stream, Encoding.UTF8))
        {
            w.Write(CAR_VS_VERSION);
            List<int> parts = vs.parts ?? new List<int>();
            w.Write(parts.Count);
            foreach (int part in parts)
            {
                w.Write(part);
            }
            var networkparts = vs.networkparts ?? new Dictionary<ulong, List<string>>();
            w.Write(networkparts.Count);
            foreach (KeyValuePair<ulong, List<string>> package in networkparts)
            {
                w.Write(package.Key);
                w.Write(package.Value.Count);
                foreach (string prefab in package.Value)
                {
                    w.Write(prefab ?? "");
                }
            }
            w.Write(vs.frontWheels);
            w.Write(vs.rearWheels);
            w.Write(vs.kitFrontWheels);
            w.Write(vs.kitRearWheels);
            w.Write(vs.useKitWheels);
            w.Write(vs.lockChangeWheels);
            WriteNullable(w, vs.winterTires);
            foreach (int? id in new[] { vs.colorId, vs.glassColorId, vs.smokeColorId, vs.wheelRimColorFrontId, vs.wheelRimColorRearId,
                                        vs.wheelSpokeColorFrontId, vs.wheelSpokeColorRearId })
            {
                WriteNullable(w, id);
            }
            foreach (Color? color in ColorsOf(vs))
            {
                WriteNullable(w, color);
            }
            w.Write(vs.vinylPresetId);
            w.Write(JSON.Serialize(vs.vinylLayers ?? new List<VinylLayer>()));
            w.Flush();
            return stream.ToArray();
        }
    }

    public static CarVisualManager.VisualSettings DeserializeCarVS(byte[] bytes)
    {
        var vs = new CarVisualManager.VisualSettings();
        using (var r = new BinaryReader(new MemoryStream(bytes), Encoding.UTF8))
        {
            byte version = r.ReadByte();
            if (version != CAR_VS_VERSION)
            {
                throw new InvalidDataException("Unknown visual settings version " + version);
            }
            int count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                vs.parts.Add(r.ReadInt32());
            }
            int packages = r.ReadInt32();
            for (int i = 0; i < packages; i++)
            {
                ulong package = r.ReadUInt64();
                int names = r.ReadInt32();
                var list = new List<string>(names);
                for (int j = 0; j < names; j++)
                {
                    list.Add(r.ReadString());
                }
                vs.networkparts[package] = list;
            }
            vs.frontWheels = r.ReadInt32();
            vs.rearWheels = r.ReadInt32();
            vs.kitFrontWheels = r.ReadInt32();
            vs.kitRearWheels = r.ReadInt32();
            vs.useKitWheels = r.ReadBoolean();
            vs.lockChangeWheels = r.ReadBoolean();
            vs.winterTires = ReadNullableBool(r);
            vs.colorId = ReadNullableInt(r);
            vs.glassColorId = ReadNullableInt(r);
            vs.smokeColorId = ReadNullableInt(r);
            vs.wheelRimColorFrontId = ReadNullableInt(r);
            vs.wheelRimColorRearId = ReadNullableInt(r);
            vs.wheelSpokeColorFrontId = ReadNullableInt(r);
            vs.wheelSpokeColorRearId = ReadNullableInt(r);
            vs.bodyColor = ReadNullableColor(r);
            vs.bodySpecularColor = ReadNullableColor(r);
            vs.bodyDuoColor = ReadNullableColor(r);
            vs.glassColor = ReadNullableColor(r);
            vs.smokeColor = ReadNullableColor(r);
            vs.wheelRimFrontColor = ReadNullableColor(r);
            vs.wheelRimRearColor = ReadNullableColor(r);
            vs.wheelRimFrontSpecColor = ReadNullableColor(r);
            vs.wheelRimRearSpecColor = ReadNullableColor(r);
            vs.wheelRimFrontDuoColor = ReadNullableColor(r);
            vs.wheelRimRearDuoColor = ReadNullableColor(r);
            vs.wheelSpokeFrontColor = ReadNullableColor(r);
            vs.wheelSpokeRearColor = ReadNullableColor(r);
            vs.wheelSpokeFrontSpecColor = ReadNullableColor(r);
            vs.wheelSpokeRearSpecColor = ReadNullableColor(r);
            vs.wheelSpokeFrontDuoColor = ReadNullableColor(r);
            vs.wheelSpokeRearDuoColor = ReadNullableColor(r);
            vs.vinylPresetId = r.ReadInt32();
            vs.vinylLayers = JSON.Parse<List<VinylLayer>>(r.ReadString()) ?? new List<VinylLayer>();
        }
        return vs;
    }

    // Version byte, id, forceDefault, then the controller phases as (name, float) pairs. Null: an empty array.
    public static byte[] SerializeCarProfile(ProfilesInfo.Profile profile)
    {
        if (profile == null)
        {
            return new byte[0];
        }
        using (var stream = new MemoryStream())
        using (var w = new BinaryWriter(stream, Encoding.UTF8))
        {
            w.Write(CAR_PROFILE_VERSION);
            w.Write(profile.id);
            w.Write(profile.forceDefault);
            w.Write(profile.controllers.Count);
            foreach (KeyValuePair<string, float> controller in profile.controllers)
            {
                w.Write(controller.Key);
                w.Write(controller.Value);
            }
            w.Flush();
            return stream.ToArray();
        }
    }

    public static ProfilesInfo.Profile DeserializeCarProfile(byte[] bytes)
    {
        if (bytes == null || bytes.Length == 0)
        {
            return null;
        }
        using (var r = new BinaryReader(new MemoryStream(bytes), Encoding.UTF8))
        {
            byte version = r.ReadByte();
            if (version != CAR_PROFILE_VERSION)
            {
                throw new InvalidDataException("Unknown car profile version " + version);
            }
            var profile = new ProfilesInfo.Profile(r.ReadInt32());
            profile.forceDefault = r.ReadBoolean();
            int count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string name = r.ReadString();
                profile.controllers[name] = r.ReadSingle();
            }
            return profile;
        }
    }

    private static IEnumerable<Color?> ColorsOf(CarVisualManager.VisualSettings vs)
    {
        yield return vs.bodyColor;
        yield return vs.bodySpecularColor;
        yield return vs.bodyDuoColor;
        yield return vs.glassColor;
        yield return vs.smokeColor;
        yield return vs.wheelRimFrontColor;
        yield return vs.wheelRimRearColor;
        yield return vs.wheelRimFrontSpecColor;
        yield return vs.wheelRimRearSpecColor;
        yield return vs.wheelRimFrontDuoColor;
        yield return vs.wheelRimRearDuoColor;
        yield return vs.wheelSpokeFrontColor;
        yield return vs.wheelSpokeRearColor;
        yield return vs.wheelSpokeFrontSpecColor;
        yield return vs.wheelSpokeRearSpecColor;
        yield return vs.wheelSpokeFrontDuoColor;
        yield return vs.wheelSpokeRearDuoColor;
    }

    private static void WriteFloat(byte[] bytes, int offset, float value)
    {
        BitConverter.TryWriteBytes(new Span<byte>(bytes, offset, 4), value);
    }

    private static void WriteVector3(byte[] bytes, int offset, Vector3 v)
    {
        WriteFloat(bytes, offset, v.x);
        WriteFloat(bytes, offset + 4, v.y);
        WriteFloat(bytes, offset + 8, v.z);
    }

    private static void WriteQuaternion(byte[] bytes, int offset, Quaternion q)
    {
        WriteFloat(bytes, offset, q.x);
        WriteFloat(bytes, offset + 4, q.y);
        WriteFloat(bytes, offset + 8, q.z);
        WriteFloat(bytes, offset + 12, q.w);
    }

    private static void WriteNullable(BinaryWriter w, int? value)
    {
        w.Write(value.HasValue);
        if (value.HasValue)
        {
            w.Write(value.Value);
        }
    }

    private static void WriteNullable(BinaryWriter w, bool? value)
    {
        w.Write(value.HasValue);
        if (value.HasValue)
        {
            w.Write(value.Value);
        }
    }

    private static void WriteNullable(BinaryWriter w, Color? value)
    {
        w.Write(value.HasValue);
        if (value.HasValue)
        {
            w.Write(value.Value.r);
            w.Write(value.Value.g);
            w.Write(value.Value.b);
            w.Write(value.Value.a);
        }
    }

    private static int? ReadNullableInt(BinaryReader r)
    {
        return r.ReadBoolean() ? r.ReadInt32() : (int?)null;
    }

    private static bool? ReadNullableBool(BinaryReader r)
    {
        return r.ReadBoolean() ? r.ReadBoolean() : (bool?)null;
    }

    private static Color? ReadNullableColor(BinaryReader r)
    {
        if (!r.ReadBoolean())
        {
            return null;
        }
        return new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
    }
}

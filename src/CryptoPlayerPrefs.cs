using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

// PlayerPrefs with hidden keys and AES-encrypted values (fixed app key, random IV per value).
// A value that cannot be decrypted reads as missing.
public static class CryptoPlayerPrefs
{
    private const string KEY_PREFIX = "cpp_";
    private static readonly byte[] s_key = SHA256.HashData(Encoding.UTF8.GetBytes("PelvaLix.DriftGame.CryptoPlayerPrefs.v1"));

    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(HideKey(key));
    }

    public static void DeleteKey(string key)
    {
        PlayerPrefs.DeleteKey(HideKey(key));
    }

    public static void DeleteAll()
    {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
    }

    public static void Save()
    {
        PlayerPrefs.Save();
    }

    public static string GetString(string key, string defaultValue = "")
    {
        string hidden = HideKey(key);
        if (!PlayerPrefs.HasKey(hidden))
        {
            return defaultValue;
        }
        string value = Decrypt(PlayerPrefs.GetString(hidden, ""));
        return value ?? defaultValue;
    }

    public static void SetString(string key, string value)
    {
        PlayerPrefs.SetString(HideKey(key), Encrypt(value ?? ""));
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        string text = GetString(key, null);
        return text != null && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;
    }

    public static void SetInt(string key, int value)
    {
        SetString(key, value.ToString(CultureInfo.InvariantCulture));
    }

    public static float GetFloat(string key, float defaultValue = 0f)
    {
        string text = GetString(key, null);
        return text != null && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : defaultValue;
    }

    public static void SetFloat(string key, float value)
    {
        SetString(key, value.ToString("R", CultureInfo.InvariantCulture));
    }

    private static string HideKey(string key)
    {
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? ""));
        return KEY_PREFIX + Convert.ToHexString(hash, 0, 16);
    }

    private static string Encrypt(string value)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = s_key;
            aes.GenerateIV();
            byte[] plain = Encoding.UTF8.GetBytes(value);
            byte[] cipher = aes.EncryptCbc(plain, aes.IV);
            byte[] result = new byte[aes.IV.Length + cipher.Length];
            Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
            Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
            return Convert.ToBase64String(result);
        }
    }

    private static string Decrypt(string stored)
    {
        try
        {
            byte[] data = Convert.FromBase64String(stored);
            using (Aes aes = Aes.Create())
            {
                aes.Key = s_key;
                int ivLength = aes.BlockSize / 8;
                if (data.Length <= ivLength)
                {
                    return null;
                }
                byte[] iv = new byte[ivLength];
                Buffer.BlockCopy(data, 0, iv, 0, ivLength);
                byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(data, ivLength, data.Length - ivLength), iv);
                return Encoding.UTF8.GetString(plain);
            }
        }
        catch (Exception)
        {
            return null;
        }
    }
}

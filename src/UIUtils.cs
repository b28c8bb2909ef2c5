using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using DB;
using DB.Meta;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

// Formatting and small helpers shared by the screens.
public static class UIUtils
{
    public enum ECup
    {
        First = 1,
        Second = 2,
        Third = 3
    }

    private static readonly NumberFormatInfo m_moneyFormat = new NumberFormatInfo { NumberGroupSeparator = " ", NumberDecimalDigits = 0 };
    private static readonly Regex m_nguiColor = new Regex(@"\[([0-9a-fA-F]{6}(?:[0-9a-fA-F]{2})?)\]");
    private static readonly HashSet<Texture2D> m_createdTextures = new HashSet<Texture2D>();

    #region Time and numbers

    // "m:ss.fff"; "--:--.---" without a time.
    public static string TimeToMSMString(float? seconds)
    {
        if (!seconds.HasValue || float.IsNaN(seconds.Value) || float.IsInfinity(seconds.Value))
            return "--:--.---";

        TimeSpan t = TimeSpan.FromSeconds(Math.Abs(seconds.Value));
        string text = string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}.{2:000}", (int)t.TotalMinutes, t.Seconds, t.Milliseconds);
        return seconds.Value < 0f ? "-" + text : text;
    }

    // "h:mm:ss.fff"; "-:--:--.---" without a time.
    public static string TimeToHMSMString(float? seconds)
    {
        if (!seconds.HasValue || float.IsNaN(seconds.Value) || float.IsInfinity(seconds.Value))
            return "-:--:--.---";

        TimeSpan t = TimeSpan.FromSeconds(Math.Max(0f, seconds.Value));
        return string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}.{3:000}", (int)t.TotalHours, t.Minutes, t.Seconds, t.Milliseconds);
    }

    // "h:mm:ss"
    public static string TimeToHMSString(double seconds)
    {
        TimeSpan t = TimeSpan.FromSeconds(Math.Max(0d, seconds));
        return string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}", (int)t.TotalHours, t.Minutes, t.Seconds);
    }

    public static string GetDayString(int days)
    {
        return (Math.Abs(days) == 1 ? LocalizationKeys.time_day : LocalizationKeys.time_days).Localized();
    }

    // Three digits, as the speedometer shows them: 7 -> "007".
    public static string NumToTreeSignString(int value)
    {
        return Mathf.Clamp(value, 0, 999).ToString("000", CultureInfo.InvariantCulture);
    }

    public static string NumToTreeSignString(float value)
    {
        return NumToTreeSignString(Mathf.RoundToInt(value));
    }

    // Thousands separated by spaces: 1234567 -> "1 234 567".
    public static string MoneyToString(long money)
    {
        return money.ToString("N0", m_moneyFormat);
    }

    public static string MoneyToString(float money)
    {
        return MoneyToString((long)Math.Round(money));
    }

    #endregion

    #region Text tags

    // NGUI colour tags "[rrggbb]text[-]" -> rich text "<color=#rrggbb>text</color>".
    public static string ConvertNGUIColorToRich(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text ?? string.Empty;
        string result = m_nguiColor.Replace(text, m => "<color=#" + m.Groups[1].Value + ">");
        return result.Replace("[-]", "</color>");
    }

    // NGUI tags (colours, [b] [i] [u] [s] [sub] [sup]) -> TextMeshPro tags.
    public static string ConvertNGUIToTMPTags(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text ?? string.Empty;
        StringBuilder result = new StringBuilder(ConvertNGUIColorToRich(text));
        foreach (string tag in new[] { "b", "i", "u", "s", "sub", "sup" })
        {
            result.Replace("[" + tag + "]", "<" + tag + ">");
            result.Replace("[/" + tag + "]", "</" + tag + ">");
        }
        return result.ToString();
    }

    // A sprite tag of the player's platform, for names in lists and chat ("" when not shown).
    public static string GetPlatfomIconTagIfNeed(GameOverlay.UserPlatform.Id platform)
    {
        if (platform == GameOverlay.UserPlatform.Id.Unknown || platform == GameOverlay.UserPlatform.Id._Count)
            return string.Empty;
        if (GameOverlay.Overlay.instance != null && !GameOverlay.UserPlatform.IsNeedShowLocalPlatformIcon(platform))
            return string.Empty;
        return " <sprite name=\"" + platform.ToString().ToLowerInvariant() + "\">";
    }

    public static string GetRaceModeLocalizedName(RaceMode mode)
    {
        switch (mode)
        {
            case RaceMode.Drift:
                return LocalizationKeys.singlemode_dirft.Localized();
            case RaceMode.TimeAttack:
                return LocalizationKeys.singlemode_timeattack.Localized();
            case RaceMode.Freeride:
                return LocalizationKeys.singlemode_training.Localized();
            case RaceMode.XDS:
                return LocalizationKeys.singlemode_xds.Localized();
            case RaceMode.NetworkFreeride:
                return LocalizationKeys.singlemode_multiplayer.Localized();
            case RaceMode.Dyno:
                return LocalizationKeys.nav_hint_dyno.Localized();
            case RaceMode.HalloweenEvent:
                return LocalizationKeys.singlemode_halloween.Localized();
            default:
                return mode.ToString();
        }
    }

    #endregion

    #region Cups and results

    // Results and norms of the player's current car (globals.lastCarId) with its chosen setup.
    public static RaceResult GetRaceResult(int trackId, RaceMode mode)
    {
        GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        if (prefs == null || prefs.stats == null)
            return null;
        int carId = prefs.globals.lastCarId;
        return prefs.stats.GetRaceResult(trackId, carId, prefs.carSettings.GetProfileIdForCar(carId), mode);
    }

    // Cup norms of the race being loaded or run on this track (else the last mode played there).
    public static RaceResultNorm GetLastNorms(int trackId)
    {
        GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        BaseModel model = DI.DependencyInjector.Resolve<BaseModel>();
        if (prefs == null || model == null)
            return null;

        LoadRaceState loadState = States.State<LoadRaceState>();
        RaceMode mode = loadState != null ? loadState.currentRaceMode : prefs.stats.GetLastRaceModeForTrack(trackId);
        int carId = prefs.globals.lastCarId;
        return model.GetNorms(carId, prefs.carSettings.GetProfileIdForCar(carId), trackId, mode);
    }

    // Best drift points of the current car on the track, "---" when none.
    public static string MakeViewBestDriftPoints(int trackId)
    {
        RaceResult result = GetRaceResult(trackId, RaceMode.Drift);
        if (result == null || result.recordDriftPoints <= 0f)
            return "---";
        return MoneyToString(result.recordDriftPoints);
    }

    // The norm of a cup: a lap time (time attack) or drift points.
    public static string GetCupNormAsString(RaceResultNorm norms, ECup cup)
    {
        if (norms == null)
            return CupNormToString(false);
        float norm = norms.GetNorm((int)cup);
        return norms.isTimeNorm ? TimeToMSMString(norm) : MoneyToString(norm);
    }

    // What a cup norm shows when there is none.
    public static string CupNormToString(bool isTime)
    {
        return isTime ? TimeToMSMString(null) : "---";
    }

    public static int GetCupNormAward(RaceResultNorm norms, ECup cup)
    {
        return norms == null ? 0 : norms.GetAward((int)cup);
    }

    #endregion

    #region Textures and objects

    // A UI texture from Resources; a blank one (named after the path) when the file is missing.
    public static Texture2D LoadUITexture(string path)
    {
        Texture2D texture = Resources.Load<Texture2D>(path);
        if (texture == null)
        {
            texture = new Texture2D(2, 2);
            texture.name = path;
            m_createdTextures.Add(texture);
        }
        return texture;
    }

    public static Sprite LoadUISprite(string path)
    {
        Sprite sprite = Resources.Load<Sprite>(path);
        return sprite != null ? sprite : CreateSprite(LoadUITexture(path));
    }

    public static Sprite CreateSprite(Texture2D texture)
    {
        if (texture == null)
            return null;
        Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        sprite.name = texture.name;
        return sprite;
    }

    public static void UnloadTex(Texture2D texture)
    {
        if (texture == null)
            return;
        if (m_createdTextures.Remove(texture))
            UnityEngine.Object.Destroy(texture);
        else
            Resources.UnloadAsset(texture);
    }

    public static void UnloadTexProp(Binding.TextureProperty property)
    {
        if (property == null)
            return;
        UnloadTex(property.value as Texture2D);
        property.value = null;
    }

    public static void DestroyChildren(Transform parent)
    {
        if (parent == null)
            return;
        for (int i = parent.childCount - 1; i >= 0; i--)
            UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
    }

    #endregion

    #region Input

    public static bool IsPointerOverGameObject()
    {
        return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
    }

    // A text field has the keyboard (hotkeys must not fire).
    public static bool InputHasFocus()
    {
        if (GameInput.InputManager.GetLockedInputObject() != null)
            return true;

        GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        if (selected == null)
            return false;

        TMP_InputField tmpInput = selected.GetComponent<TMP_InputField>();
        if (tmpInput != null && tmpInput.isFocused)
            return true;

        UnityEngine.UI.InputField input = selected.GetComponent<UnityEngine.UI.InputField>();
        return input != null && input.isFocused;
    }

    #endregion

    public static void LogNullReference(string where, string what)
    {
        GameLog.Print(AlertLevel.Error, "UI", where + ": " + what + " is null");
    }
}

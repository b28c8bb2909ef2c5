using System;

// Text of a localization key in the current language.
public static class LocalizationKeysExtensions
{
    public static string Localized(this LocalizationKeys.Key key)
    {
        return key == null ? string.Empty : LocalizationService.Localize(key.KeyValue);
    }

    // The key's text used as a format string.
    public static string LocalizedFormat(this LocalizationKeys.Key key, params object[] args)
    {
        string text = key.Localized();
        if (args == null || args.Length == 0)
            return text;
        try
        {
            return string.Format(text, args);
        }
        catch (FormatException)
        {
            GameLog.Print(AlertLevel.Warning, "Localization", "bad format text for " + key.KeyValue + ": " + text);
            return text;
        }
    }

    // The key is a template ("settings_category_{0}_title"): the value completes it, then it is localized.
    public static string FormatLocalized(this LocalizationKeys.Key key, object value)
    {
        if (key == null)
            return string.Empty;
        string name = key.KeyValue.Contains("{0}") ? string.Format(key.KeyValue, value) : key.KeyValue + value;
        return LocalizationService.Localize(name);
    }

    // Localizes the key with a suffix appended ("input_action_" + "brake").
    public static string AddLocalized(this LocalizationKeys.Key key, string suffix)
    {
        if (key == null)
            return string.Empty;
        return LocalizationService.Localize(key.KeyValue + suffix);
    }
}

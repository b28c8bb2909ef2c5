/*
 * Settings entry for a numeric range shown as a slider. It stores a 0..1 position and maps it
 * linearly onto min..max. The arrows move the value by step, and the title is formatted from the
 * mapped value.
 */
using UnityEngine;

public class TrackListSettingsItem : BaseListSettingsItem
{
    public float normalizedValue { get; private set; }

    public float value
    {
        get
        {
            // Example: min 0, max 10 and normalizedValue 0.3 give 3.
            return min + (max - min) * normalizedValue;
        }

        set
        {
            // The position is clamped to 0..1, so stepping past an end stops there: with max 10,
            // 9.5 plus a step of 1 stores 1 and reads back 10.
            normalizedValue = Mathf.Clamp01((value - min) / (max - min));
        }
    }

    public float min { get; private set; }
    public float max { get; private set; }
    public float step { get; private set; }
    public string format { get; private set; }

    public TrackListSettingsItem()
    {
        min = 0;
        max = 1;
        step = 0.1f;
        format = "{0}"; 
    }

    /// <summary>
    /// The default format shows two decimals, so a value of 3 reads "3.00".
    /// </summary>
    public TrackListSettingsItem(float min, float max, float step, string format = "{0:0.00}")
    {
        this.min = min;
        this.max = max;
        this.step = step;
        this.format = format;
    }

    public override string GetCurrentValueTitle()
    {
        return string.Format(format, value);
    }

    public override float GetTrackValue()
    {
        return normalizedValue;
    }

    public override void SetTrackValue(float newValue)
    {
        // The slider's position is stored as given, and change listeners are then notified.
        normalizedValue = newValue;
        OnChangeValue();
    }

    public override float GetMax()
    {
        return max;
    }

    public override float GetMin()
    {
        return min;
    }

    public override void OnChangeValue()
    {
        base.OnChangeValue();
    }

    public override void NextValue()
    {
        value = value + step;
        base.NextValue();
    }

    public override void PrevValue()
    {
        value = value - step;
        base.PrevValue();
    }
}

/*
 * Exposes a race result's cup thresholds and current cup level as bindable values. A null norm
 * hides the panel and leaves the previous values in place.
 */
using UnityEngine;
using Binding;
using Binding.Base;

public class UICapsResultContext : BaseBindingBehaviourTarget
{
    public readonly Property<bool> visible = new BoolProperty(false);
    public readonly Property<string> goldLimit = new StringProperty();
    public readonly Property<string> silverLimit = new StringProperty();
    public readonly Property<string> bronzeLimit = new StringProperty();
    public readonly Property<int> cupsLevel = new IntProperty(4);
    public readonly Property<bool> isTimeattack = new BoolProperty(false);

    public void SetInfo(DB.Meta.RaceResultNorm norms, int cupIndex)
    {
        visible.value = (norms != null);
        if (visible.value == true)
        {
            isTimeattack.value = (norms.raceMode == RaceMode.TimeAttack);
            goldLimit.value = UIUtils.GetCupNormAsString(norms, UIUtils.ECup.First);
            silverLimit.value = UIUtils.GetCupNormAsString(norms, UIUtils.ECup.Second);
            bronzeLimit.value = UIUtils.GetCupNormAsString(norms, UIUtils.ECup.Third);
            cupsLevel.value = cupIndex;
            // Cup indices below 1 fall back to 4, the same as the default, so an index of 0 shows
            // level 4.
            if (cupsLevel.value < 1)
            {
                cupsLevel.value = 4;
            }
        }
    }
}

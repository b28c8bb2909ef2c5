/*
 * Race start countdown: each new seconds value plays the countdown sound, or the ready sound at 0,
 * and raises the countdown event. Repeated values are ignored.
 */
using UnityEngine;
using Binding;
using Binding.Base;

public class UIStartContext : BaseBindingBehaviourTarget
{
    private IntProperty m_count = new IntProperty(-1);

    protected override void OnActivate()
    {
        base.OnActivate();
        // Reset on activation so the first value of the next countdown plays even if it matches
        // the last one.
        m_count.value = -1;
    }

    public void Play(int seconds)
    {
        if (m_count.value == seconds)
        {
            return;
        }
        m_count.value = seconds;

        SoundController.Play2DUISound(seconds == 0 ? SoundSample.UI_Ready : SoundSample.UI_321, 0f, 1f);

        GameEvents.RaceStartCountDown(seconds);
    }
}

using UnityEngine;

/// <summary>
/// Кэширует значение стата, не обновляет его каждый раз при вызове AddDelta
/// Обновляет только, когда накопилось достаточное количество дельт
/// Это позволяет обновлять статы не каждый кадр
///  
/// Отправка происходит:
///     - Когда накопилась дельта stepSize
///     - Вызвали вручную SendCurrentToStat
///     
/// Сделано для стата ATQuality, так как он может обновляться каждый кадр, что не очень хорошо для Steam SDK.
/// </summary>
public class StatsCachedUpdater
{
    StatsManager.EStats m_stat;
    float m_step;

    float m_curValue;
    float m_nextStepValue;

    public StatsCachedUpdater(StatsManager.EStats stat, int step = 1)
    {
        Init(stat, step);
    }

    public void Init(StatsManager.EStats stat, int step = 1)
    {
        m_stat = stat;
        m_step = step;

        // The current stat value is the baseline for the first threshold.
        StatsManager.GetStat(stat, out m_curValue);
        UpdateNextStepValue();
    }

    void UpdateNextStepValue()
    {
        // Next multiple of step strictly above the value: 7.3 with step 5 gives 10; exactly 10
        // gives 15.
        m_nextStepValue = Mathf.FloorToInt(m_curValue / m_step) * m_step + m_step;
    }

    /// <summary>
    /// По умолчанию это значение будет отправлено в стат, когда накопится достаточное количество
    /// </summary>
    /// <param name="delta"></param>
    public void AddDelta(float delta)
    {
        m_curValue += delta;

        // A delta crossing several steps sends once. Decreases are sent only through
        // SendCurrentToStat.
        if (m_curValue >= m_nextStepValue)
        {
            SendCurrentToStat();
            UpdateNextStepValue();
        }
    }

    public void SendCurrentToStat()
    {
        StatsManager.SetStat(m_stat, m_curValue);
    }
}

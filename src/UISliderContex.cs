/*
 * Lets the navigation left and right actions move a child slider smoothly. Awake finds the slider,
 * including inactive ones, and wraps its normalized value in a smooth-slide trait. Select makes
 * that trait the single active instance, and Update ticks it every frame.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UISliderContex : MonoBehaviour
{
    private UISmoothSlideTrait m_smoothSlideTrait;
    public Slider slider { get; private set; }

    private void Awake()
    {
        slider = GetComponentInChildren<Slider>(true);

        m_smoothSlideTrait = new UISmoothSlideTrait(() => slider.normalizedValue,
            value =>
                {
                    slider.normalizedValue = value;
                });

        m_smoothSlideTrait.actionLeft = GameInput.ActionType.NavLeft;
        m_smoothSlideTrait.actionRight = GameInput.ActionType.NavRight;
        m_smoothSlideTrait.multiInputMode = false;
    }

    public void Select()
    {
        UISmoothSlideTrait.activeInstance = m_smoothSlideTrait;
    }

    public void Update()
    {
        if (m_smoothSlideTrait != null)
            m_smoothSlideTrait.FixedUpdate();
    }

}

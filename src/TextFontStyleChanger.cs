/*
 * Caches the attached Text on Awake and sets its FontStyle from an integer, doing nothing without
 * one.
 */
using UnityEngine;
using UnityEngine.UI;
using Binding;

public class TextFontStyleChanger : MonoBehaviour
{
    private Text m_label;

    void Awake()
    {
        m_label = GetComponent<Text>();
    }

    public void SetFontStyle(int style)
    {
        if (m_label != null)
        {
            m_label.fontStyle = (FontStyle)style;
        }
    }
}

using UnityEngine;

// Guards a group of ButtonMissClick buttons against stray clicks: a click counts only on the button that is
// already current; a click on another button makes that one current instead.
public class MissController : MonoBehaviour
{
    private ButtonMissClick m_current;

    public void SetDefaultButton(ButtonMissClick button)
    {
        if (m_current == null)
            m_current = button;
    }

    public void Reset(ButtonMissClick button)
    {
        if (m_current == button)
            m_current = null;
    }

    public bool CheckMissClick(ButtonMissClick button)
    {
        if (m_current == button)
            return true;

        m_current = button;
        return false;
    }
}

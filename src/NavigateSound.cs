using UnityEngine;

// The sound an ElementNavigate plays when keyboard or gamepad navigation moves onto it.
public class NavigateSound : MonoBehaviour
{
    public SoundSample hoverSound = SoundSample.DefaultBtn;
    public float volume = 0.5f;

    public void PlayHover()
    {
        SoundController.Play2DUISound(hoverSound, 0f, volume);
    }
}

using System.Collections.Generic;
using UnityEngine;

// Interface sounds, music and volumes. There is no audio output: each sound played is recorded (playedSounds,
// lastPlayed) with its effective volume, so screens and tests can tell what was heard.
public class SoundController : MonoBehaviour
{
    public struct PlayedSound
    {
        public SoundSample sample;
        public float volume;
        public float pitch;
        public bool loop;
        public float time;
    }

    private const int MaxRecorded = 100;

    private static readonly List<PlayedSound> m_played = new List<PlayedSound>();
    private static float m_fxVolume = 1f;
    private static float m_musicVolume = 1f;

    private bool m_fxAudioPause;

    public static SoundController instance { get; private set; }

    // Sounds through the gamepad speaker: a console feature, off on PC.
    public static bool isPadSoundSupported { get; set; }

    public static JukeBox.MusicSignal currentMusic { get; private set; } = JukeBox.MusicSignal.Silence;

    // the volume the music plays at, 0..1
    public static float musicVolume
    {
        get { return m_musicVolume; }
    }

    public static float soundFXVolume
    {
        get { return m_fxVolume; }
    }

    public static IList<PlayedSound> playedSounds
    {
        get { return m_played; }
    }

    public static PlayedSound? lastPlayed
    {
        get { return m_played.Count > 0 ? m_played[m_played.Count - 1] : (PlayedSound?)null; }
    }

    // World sound effects (engine, tyres: the FMOD events under the master bus) are paused while a menu or a replay
    // pause is up.
    public bool fxAudioPause
    {
        get { return m_fxAudioPause; }
        set
        {
            m_fxAudioPause = value;
            FMODUnity.RuntimeManager.GetBus("bus:/").setPaused(value);
        }
    }

    public static void Play2DUISound(SoundSample sample, float delay = 0f, float volume = 1f)
    {
        if (delay > 0f)
            TimeController.AddCallback(delay, () => Record(sample, volume, 1f, false));
        else
            Record(sample, volume, 1f, false);
    }

    public static void Play2DSound(SoundSample sample, float volume = 1f, float pitch = 1f, bool loop = false)
    {
        Record(sample, volume, pitch, loop);
    }

    public static void PlayMusic(JukeBox.MusicSignal signal)
    {
        if (currentMusic == signal)
            return;
        currentMusic = signal;
        LogMusic();
    }

    // 0..1; the music playing takes it at once
    public static void SetMusicVolume(float volume)
    {
        m_musicVolume = Mathf.Clamp01(volume);
        LogMusic();
    }

    private static void LogMusic()
    {
        GameLog.Print(AlertLevel.Notify, "Sound", "music: " + currentMusic + " at volume " + m_musicVolume.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
    }

    // 0..1
    public static void SetSoundFXVolume(float volume)
    {
        m_fxVolume = Mathf.Clamp01(volume);
    }

    public static void ClearPlayed()
    {
        m_played.Clear();
    }

    private static void Record(SoundSample sample, float volume, float pitch, bool loop)
    {
        m_played.Add(new PlayedSound
        {
            sample = sample,
            volume = volume * m_fxVolume,
            pitch = pitch,
            loop = loop,
            time = Time.unscaledTime
        });
        if (m_played.Count > MaxRecorded)
            m_played.RemoveAt(0);
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }
}

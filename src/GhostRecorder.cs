using UnityEngine;

// Records a car's run: while recording, each physics step adds the car's pose and velocity at the race time
// (the time given to Record plus the steps since) to data.
public class GhostRecorder : MonoBehaviour
{
    private RaceCar m_source;
    private float m_time;

    public GhostData data { get; private set; } = new GhostData();
    public bool isRecording { get; private set; }

    public void SetRecordSource(RaceCar car)
    {
        m_source = car;
    }

    public void ClearRecorderSource()
    {
        m_source = null;
    }

    // Starts a new run at race time startTime; the run recorded before is replaced (data is a new object, so a run
    // handed to a player stays as it was).
    public void Record(float startTime = 0f)
    {
        data = new GhostData();
        if (m_source != null)
        {
            data.carId = m_source.metaInfo != null ? m_source.metaInfo.id : -1;
            data.profileId = m_source.profileMetaInfo != null ? m_source.profileMetaInfo.id : -1;
        }
        GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        if (prefs != null && prefs.globals != null)
            data.trackId = prefs.globals.lastTrackId;

        m_time = startTime;
        isRecording = true;
        AddFrame();
    }

    public void Stop()
    {
        isRecording = false;
    }

    private void FixedUpdate()
    {
        if (!isRecording)
            return;
        m_time += Time.fixedDeltaTime;
        AddFrame();
    }

    private void AddFrame()
    {
        if (m_source == null)
            return;
        Transform t = m_source.getTransform;
        Vector3 velocity = m_source.carX != null ? m_source.carX.velocity : Vector3.zero;
        data.Add(m_time, t.position, t.rotation, velocity);
    }
}

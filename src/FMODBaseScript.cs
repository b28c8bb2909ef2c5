/*
 * Base for car sound components built on FMOD Studio: it owns a list of FMODEventNode wrappers,
 * keeps their 3D attributes, SpeedMPH and CameraView in step with the car, and releases them on
 * disable. Subclasses create their nodes with CreateNode or CreateCarNamedNode inside their own
 * OnEnableHandler before calling this base version, which refuses to enable if any creation failed
 * or no RaceCar is found. Each UpdateHandler call goes on to UpdateSound when carX is present;
 * overrides call base.UpdateSound first and then drive their own events. Camera changes reach
 * every node through the CameraSwitch.onCameraChanged subscription.
 */
using System;
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using Debug = UnityEngine.Debug;
using RESULT = FMOD.RESULT;

public class FMODBaseScript : CARXBaseScript
{
    /// <summary>
    /// Holds every node created through CreateNode; OnDisableHandler releases and clears them.
    /// </summary>
    private List<FMODEventNode> m_nodes = new List<FMODEventNode>();

    private RaceCar m_raceCar;

    protected const string voidSoundEvent = "event:/GameEvents/Void";

    public RaceCar raceCar
    {
        get
        {
            // Looked up once among the parents and cached; later calls reuse the stored reference.
            return m_raceCar ?? (m_raceCar = GetComponentInParent<RaceCar>());
        }
    }

    /// <summary>
    /// Wraps one FMOD Studio event instance together with the parameter handles registered on it;
    /// CameraView and SpeedMPH are looked up at construction and stay without a handle if the event
    /// lacks them.
    /// </summary>
    public class FMODEventNode
    {
        /// <summary>
        /// Handle to a registered parameter: ID is its index in the host's m_params, or -1 when
        /// registration failed, in which case SetValue does nothing.
        /// </summary>
        public class Parameter
        {
            public int ID { get; private set; }

            public Parameter(FMODEventNode host, int ID)
            {
                this.ID = ID;
                this.m_host = host;
            }

            public void SetValue(float value)
            {
                if (ID == -1)
                {
                    return;
                }
                m_host.SetParameterValue(ID, value);
            }

            private FMODEventNode m_host;
        }

        public FMODEventNode(string eventRef)
        {
            m_params = new List<ParameterInstance>();
            m_event = RuntimeManager.CreateInstance(eventRef);
            m_event.getParameter("CameraView", out m_view);
            m_event.getParameter("SpeedMPH", out m_speedMPH);
        }

        public void Start()
        {
            m_event.start();
        }

        public void Stop(STOP_MODE mode)
        {
            m_event.stop(mode);
        }

        /// <summary>
        /// Starts or stops only when the current state differs from the requested one, so repeated
        /// calls do not restart the event; without a valid handle nothing happens.
        /// </summary>
        public void SetPlaybackState(bool playingState)
        {
            if (m_event.hasHandle())
            {
                bool query = IsPlaying();
                if (query && (!playingState))
                {
                    m_event.stop(STOP_MODE.IMMEDIATE);
                }
                else if ((!query) && playingState)
                {
                    m_event.start();
                }
            }
        }

        public bool IsPlaying()
        {
            PLAYBACK_STATE state;
            m_event.getPlaybackState(out state);
            // STARTING counts as playing, so callers that check IsPlaying before Start do not
            // start the event again while it is still starting.
            return state == PLAYBACK_STATE.STARTING || state == PLAYBACK_STATE.PLAYING;
        }

        public Parameter RegisterParameter(string name)
        {
            ParameterInstance par;
            // A parameter the event does not define yields a Parameter with ID -1 instead of an
            // error, so callers can set it without checking.
            if (m_event.getParameter(name, out par) != RESULT.OK)
            {
                return new Parameter(this, -1);
            }
            m_params.Add(par);
            // The returned ID is the position just added; for example, the third registered
            // parameter gets ID 2.
            return new Parameter(this, m_params.Count - 1);
        }

        private void SetParameterValue(int index, float value)
        {
            m_params[index].setValue(value);
        }

        /// <summary>
        /// Stops immediately, releases the instance and clears its handle and registered
        /// parameters; a second call finds no handle and does nothing.
        /// </summary>
        public void Release()
        {
            if (m_event.hasHandle())
            {
                m_event.stop(STOP_MODE.IMMEDIATE);
                m_event.release();
                m_event.clearHandle();
                m_params.Clear();
            }
        }

        public void Set3DAttributes(ATTRIBUTES_3D attributes)
        {
            m_event.set3DAttributes(attributes);
        }

        public void SetCameraViewValue(float value)
        {
            if (m_view.hasHandle())
            {
                m_view.setValue(value);
            }
        }

        public void SetCarSpeedMPHValue(float value)
        {
            if (m_speedMPH.hasHandle())
            {
                m_speedMPH.setValue(value);
            }
        }

        public const float CameraViewBamperValue = 0.0f;
        public const float CameraViewCockpitValue = 1.0f;
        public const float CameraViewRearValue = 2.0f;

        /// <summary>
        /// Maps the current camera to a CameraView value. No car or no CameraSwitch gives
        /// CameraViewRearValue. An outside view gives CameraViewBamperValue when
        /// CheckForFrontStaticView is true and CameraViewRearValue otherwise. Any other view gives
        /// CameraViewCockpitValue.
        /// </summary>
        public static float GetCurrentCameraViewParamValue(RaceCar car)
        {
            if (!(bool)car)
                return CameraViewRearValue;

            PelvaLix.Car carX = car.carX;

            float value = CameraViewRearValue;
            if (CameraSwitch.instance != null)
            {
                if (CameraSwitch.instance.CheckForOutsideView(carX))
                {
                    value = CameraSwitch.instance.CheckForFrontStaticView(carX)
                        ? CameraViewBamperValue
                        : CameraViewRearValue;
                }
                else
                {
                    value = CameraViewCockpitValue;
                }
            }

            return value;
        }

        private List<ParameterInstance> m_params;
        private EventInstance m_event;
        private ParameterInstance m_view;
        private ParameterInstance m_speedMPH;
    }

    protected override bool OnEnableHandler()
    {
        // Subclasses create their nodes before calling this, so a failed creation is already
        // recorded; the flag is never cleared in this class, so once set every later enable
        // returns false.
        if (m_someCreateOperationsFailed)
        {
            return false;
        }
        if (!(bool)raceCar)
        {
            return false;
        }
        m_cachedRigidbody = GetComponentInParent<Rigidbody>();
        // Position and velocity come from the parent Rigidbody when there is one, otherwise from
        // this object's own Transform.
        m_cachedTransform = m_cachedRigidbody ? m_cachedRigidbody.transform : GetComponent<Transform>();

        // Pushing attributes now places every node before its first update.
        Set3DAttributes();
        if (CameraSwitch.instance != null)
        {
            CameraSwitch.instance.onCameraChanged += OnCameraChanged;
        }
        return base.OnEnableHandler();
    }

    protected override void OnDisableHandler()
    {
        if (CameraSwitch.instance != null)
        {
            CameraSwitch.instance.onCameraChanged -= OnCameraChanged;
        }
        base.OnDisableHandler();
        // Nodes are released only after unsubscribing, so OnCameraChanged no longer runs for them,
        // and the cleared list lets the next enable start from an empty set.
        m_nodes.ForEach(delegate (FMODEventNode x)
            {
                x.Release();
            });
        m_nodes.Clear();
    }

    private void OnCameraChanged(CameraSwitch.ECameraType camType)
    {
        // The value is computed once and applied to every node.
        float cameraViewParamValue = FMODEventNode.GetCurrentCameraViewParamValue(raceCar);
        foreach (FMODEventNode node in m_nodes)
        {
            node.SetCameraViewValue(cameraViewParamValue);
        }
    }

    protected override void UpdateHandler(float dt)
    {
        base.UpdateHandler(dt);

        // Without a car or its carX there is nothing to read, so UpdateSound is skipped for this
        // frame.
        if (raceCar?.carX == null)
        {
            return;
        }
        UpdateSound(dt);
    }

    protected virtual void UpdateSound(float dt)
    {
        // Speed and 3D attributes are refreshed for all nodes each frame before subclasses drive
        // their own parameters.
        float speedMPH = raceCar.carX.speedMPH;
        foreach (FMODEventNode node in m_nodes)
        {
            node.SetCarSpeedMPHValue(speedMPH);
        }
        Set3DAttributes();
    }

    /// <summary>
    /// {0} in eventRef is replaced by the car's metaInfo.name, so
    /// "event:/GameEvents/Cars/{0}/Engine" for a car named A becomes
    /// "event:/GameEvents/Cars/A/Engine"; if that path does not resolve, the fallback is used.
    /// </summary>
    protected bool CreateCarNamedNode(ref FMODEventNode eventNode, string eventRef, string fallbackEventRef = FMODBaseScript.voidSoundEvent)
    {
        return CreateNode(ref eventNode, string.Format(eventRef, raceCar.metaInfo.name), fallbackEventRef);
    }

    /// <summary>
    /// Set when any node creation fails, and read by OnEnableHandler.
    /// </summary>
    bool m_someCreateOperationsFailed;

    protected bool CreateNode(ref FMODEventNode eventNode, string eventRef, string fallbackEventRef = FMODBaseScript.voidSoundEvent)
    {
        // Falls back to fallbackEventRef and then to voidSoundEvent, so only a bank without even
        // the void event gives an empty string.
        eventRef = ResolveEventLink(eventRef, fallbackEventRef);

        if (String.IsNullOrEmpty(eventRef))
        {
            m_someCreateOperationsFailed = true;
            return false;
        }

        try
        {
            eventNode = new FMODEventNode(eventRef);
            m_nodes.Add(eventNode);
            // A new node takes the current camera view at once instead of waiting for the next
            // camera change.
            eventNode.SetCameraViewValue(FMODEventNode.GetCurrentCameraViewParamValue(raceCar));
        }
        catch
        {
            eventNode = null;
            m_someCreateOperationsFailed = true;
        }
        return true;
    }

    /// <summary>
    /// Unlike CreateNode, a missing event yields null instead of a fallback, letting callers treat
    /// the sound as optional.
    /// </summary>
    protected FMODEventNode CreateNodeIfExist(string eventRef)
    {
        Guid guid;
        var query = FMODUnity.RuntimeManager.StudioSystem.lookupID(eventRef, out guid);
        if (query == RESULT.OK)
        {
            FMODEventNode node = null;
            CreateNode(ref node, eventRef, voidSoundEvent);
            return node;
        }
        return null;
    }

    /// <summary>
    /// Each candidate is checked with lookupID in order: eventLink, defaultLink, then
    /// voidSoundEvent. The first that resolves is returned, or String.Empty if none does.
    /// </summary>
    private string ResolveEventLink(string eventLink, string defaultLink = FMODBaseScript.voidSoundEvent)
    {
        Guid guid;
        string str = eventLink;
        FMOD.Studio.System studioSys = FMODUnity.RuntimeManager.StudioSystem;
        RESULT query = studioSys.lookupID(str, out guid);
        if (query != RESULT.OK)
        {
            str = defaultLink;
            query = studioSys.lookupID(str, out guid);
            if (query != RESULT.OK)
            {
                str = voidSoundEvent;
                query = studioSys.lookupID(str, out guid);
                if (query != RESULT.OK)
                {
                    str = String.Empty;
                }
            }
        }
        return str;
    }

    /// <summary>
    /// Uses the transform and rigidbody cached in OnEnableHandler, so it depends on OnEnableHandler
    /// having run first.
    /// </summary>
    protected void Set3DAttributes()
    {
        ATTRIBUTES_3D tempAttrs = To3DAttributes(m_cachedTransform, m_cachedRigidbody);
        m_nodes.ForEach(delegate (FMODEventNode x)
            {
                x.Set3DAttributes(tempAttrs);
            });
    }

    /// <summary>
    /// Forward and up are the transform's rotation applied to the unit axes; velocity keeps its
    /// default zero when there is no rigidbody.
    /// </summary>
    private static ATTRIBUTES_3D To3DAttributes(Transform paramTransform, Rigidbody rigidbody)
    {
        ATTRIBUTES_3D result = new ATTRIBUTES_3D();
        Quaternion rotation = paramTransform.rotation;
        Vector3 front = rotation * Vector3.forward,
                top = rotation * Vector3.up,
                position = paramTransform.position;
        result.forward = ToFMODVector(front);
        result.up = ToFMODVector(top);
        result.position = ToFMODVector(position);
        if (rigidbody)
        {
            result.velocity = ToFMODVector(rigidbody.velocity);
        }
        return result;
    }

    private static VECTOR ToFMODVector(Vector3 vec)
    {
        VECTOR result;
        result.x = vec.x;
        result.y = vec.y;
        result.z = vec.z;
        return result;
    }

    private Transform m_cachedTransform;
    private Rigidbody m_cachedRigidbody;
}

using System;
using DB;
using PelvaLix;
using UnityEngine;

// The game's car on the car root: wraps the physics car (carX), tracks ground contact, flips, progress along the
// track and wrong-way driving each physics step, and carries the car's meta data and network bits.
public class RaceCar : BaseCar
{
    private const float WrongWaySpeed = 2f;     // m/s back along the track
    private const float WrongWayTime = 1f;      // s before the flag is raised

    private GroundDetector m_groundDetector;
    private PositionOnSpline m_positionOnSpline;
    private Rigidbody m_rigidbody;
    private bool m_useTC;
    private float m_wrongWayTimer;
    private string m_nickName = "";

    public DriftController attachedDriftController { get; set; }

    // meta data of the car and its setup
    public DB.Meta.PlayerCar metaInfo;
    public DB.Meta.PlayerCarProfile profileMetaInfo;

    public bool isLocalPlayer;
    public bool isNetworkCar;
    public bool vinylsNotSupport;

    public CarModel carModel;
    public CarFlares flares;
    // 0,1 front; 2,3 rear
    public Transform[] wheelCapsParents = new Transform[0];

    public SyncMultiplayer.NetworkPlayer networkPlayer;
    public Color networkColor = Color.gray;
    public float networkQuality = 1f;
    public float spawnHeight = 0.5f;

    public event Action<Collision> OnCollisionEnterEvent;

    public bool onGround => m_groundDetector != null && m_groundDetector.onGround;
    public bool offRoad => m_groundDetector != null && m_groundDetector.offRoad;
    public bool flipped => m_groundDetector != null && m_groundDetector.flipped;
    public int wheelsCountOnGround => m_groundDetector != null ? m_groundDetector.wheelsCountOnGround : 0;
    public int wheelsCountOnTrack => m_groundDetector != null ? m_groundDetector.WheelsCountOnTrack : 0;

    // driving against the track direction for a moment
    public bool wrongWay { get; private set; }

    public PositionOnSpline positionOnSpline
    {
        get
        {
            if (m_positionOnSpline == null)
                m_positionOnSpline = gameObject.GetOrAddComponent<PositionOnSpline>();
            return m_positionOnSpline;
        }
    }

    public Rigidbody getRigidbody
    {
        get
        {
            if (m_rigidbody == null)
                m_rigidbody = GetComponent<Rigidbody>();
            return m_rigidbody;
        }
    }

    public bool isLoaded => carModel == null || !carModel.IsLoading();

    // pivot to front/rear bumper, metres
    public float lengthFront
    {
        get
        {
            Bounds b = BodyBounds();
            return b.center.z + b.size.z * 0.5f;
        }
    }

    public float lengthRear
    {
        get
        {
            Bounds b = BodyBounds();
            return b.size.z * 0.5f - b.center.z;
        }
    }

    // traction control (ESP); switching it raises GameEvents.CarTCChanged
    public bool useTC
    {
        get { return m_useTC; }
        set
        {
            if (m_useTC == value)
                return;
            m_useTC = value;
            if (carX != null)
                carX.tractionControl = value;
            GameEvents.CarTCChanged(value);
        }
    }

    public string nickName => m_nickName;
    public bool nickNameVisible { get; private set; }

    protected virtual void Awake()
    {
        m_groundDetector = new GroundDetector(this);
        if (m_positionOnSpline == null)
            m_positionOnSpline = gameObject.GetOrAddComponent<PositionOnSpline>();
    }

    protected virtual void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        m_groundDetector.FixedUpdate(dt);

        Car car = carX;
        if (car == null)
            return;
        positionOnSpline.UpdatePosition(transform.position, car.velocity, dt);
        UpdateWrongWay(dt);
    }

    private void UpdateWrongWay(float dt)
    {
        var pos = positionOnSpline;
        if (pos.track == null || pos.track.centerLine == null)
        {
            wrongWay = false;
            m_wrongWayTimer = 0f;
            return;
        }

        if (pos.speedAlongTrack < -WrongWaySpeed)
            m_wrongWayTimer += dt;
        else if (pos.speedAlongTrack > 0f)
            m_wrongWayTimer = 0f;
        wrongWay = m_wrongWayTimer > WrongWayTime;
    }

    private void OnCollisionEnter(Collision collision)
    {
        OnCollisionEnterEvent?.Invoke(collision);
    }

    // Horizontal direction of travel (heading when nearly stopped) for the minimap.
    public Vector3 GetDirectionForMinimap()
    {
        Vector3 dir = carX != null ? carX.velocity : Vector3.zero;
        dir.y = 0f;
        if (dir.sqrMagnitude < 4f)
        {
            dir = transform.forward;
            dir.y = 0f;
        }
        return dir.sqrMagnitude > 1e-6f ? dir.normalized : Vector3.forward;
    }

    // Applies a player's dyno tuning: the setup's base physics from the factory, then the tuned physical values. The
    // phases (controllers) are the tuning; the stored values are only their copy made at a save, so a preview that
    // was never saved is evaluated here.
    public void ApplyAdvancedProfile(BaseModel model, ProfilesInfo.Profile profile)
    {
        if (carX == null)
            return;
        DB.Meta.PlayerCarProfile setup = profile != null && model != null ? model.GetById<DB.Meta.PlayerCarProfile>(profile.id) : null;
        setup = setup ?? profileMetaInfo;
        CarDesc desc = PlayerCarFactory.BuildCarDesc(metaInfo, setup);
        if (profile != null)
            PlayerCarFactory.ApplyTunedValues(desc, setup != null
                ? CarProfile.CarProfileController.EvaluateValues(setup.dynoInfo.controllers, profile.controllers)
                : profile.values);
        SetDesc(GetDesc(desc));
    }

    public void SpawnNickNameUIPrefab(string nickName)
    {
        m_nickName = nickName ?? "";
        nickNameVisible = true;
    }

    public void UpdateNickName(string nickName)
    {
        m_nickName = nickName ?? "";
    }

    public void SetVisibleUIName(bool visible)
    {
        nickNameVisible = visible;
    }

    // Skid marks are not drawn by the stand-in engine; there is nothing left on the road to clear.
    public void ClearSkidmark()
    {
    }

    public void ClearSmoke()
    {
        foreach (var smoke in GetComponentsInChildren<BaseWheelSmoke>())
            smoke.ClearSmoke();
    }

    private Bounds BodyBounds()
    {
        return carX != null ? carX.bodyBounds : new CarDesc().weight.bounds;
    }
}

// A wheel force-feedback backend (Logitech SDK, DirectInput, or none); chosen by PCFFBManager.
public interface IForceFeedbackSystem
{
    bool isInitiated { get; }

    void Initialize();

    bool IsThisDeviceController(Rewired.Controller controller);

    void SetConstantForce(float k);

    void PlayImpactEffect(float k);

    void PlayGrassSurfaceEffect(float k);

    void PlayGravelSurfaceEffect(float k);

    void StopEffects(bool instant = true);

    bool IsFFBWheelExist();

    void Enable();

    void Disable();

    void Update();
}

// Owns the current force-feedback backend for WheelForceFeedbackSupport.
public interface IFFBManager
{
    IForceFeedbackSystem feedback { get; }

    void Initialize();

    void Release();

    void OnControllerListChanged(Rewired.Controller addedController, Rewired.Controller removedController);

    void OnUpdateDInputSettings();

    void OnEnable();

    void OnDisable();

    void OnApplicationFocus(bool focusState);

    void Update();
}

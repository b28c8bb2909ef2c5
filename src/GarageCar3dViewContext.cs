using System;
using System.Collections.Generic;
using DB;
using DB.Meta;
using DI;
using GameOverlay;
using UnityEngine;

// The car shown in the garage (a scene object, registered in DI for the screens' [ContextDependency] fields).
// It shows the player's current car (globals.lastCarId): selecting another owned car makes that one current and
// saves it; locked cars are never selected (the catalog buys them first). The car itself is a RaceCar made by
// PlayerCarFactory with the car's current setup, placed at this object; screens preview a setup (ApplyProfile) or a
// look (ApplyCustomization) on it and go back to the saved ones (ApplyDefaultProfile/ApplyDefaultCustomization).
public class GarageCar3dViewContext : MonoBehaviour
{
    public struct CarLockedInfo
    {
        public bool locked;
        public DLCCode dlcCode;
        public ECurrencyType currencyType;
        public int cost;
    }

    private GamePrefs m_prefs;
    private BaseModel m_model;
    private PlayerCarFactory m_carFactory;

    private RaceCar m_raceCar;
    private int m_raceCarId = -1;
    private int m_raceCarProfileId = -1;
    private bool m_visible;
    private bool m_loadedRaised;
    private CarVisualManager.VisualSettings m_shownLook;

    public PlayerCar selectedCarData { get; private set; }

    // The profile (setup) the shown car has: the saved one, or a previewed one.
    public int shownProfileId
    {
        get { return m_raceCarProfileId; }
    }

    // The look the shown car has: the saved one, or a preview.
    public CarVisualManager.VisualSettings shownLook
    {
        get { return m_shownLook; }
    }

    public event Action SelectedCarChangedEvent;
    public event Action CarViewLoadedEvent;

    // A destroyed view drops out of the registry by itself (DI skips dead objects).
    private void Awake()
    {
        DependencyInjector.Register(this);
    }

    private void Update()
    {
        if (!m_loadedRaised && IsCarViewCreated())
        {
            m_loadedRaised = true;
            CarViewLoadedEvent?.Invoke();
        }
    }

    #region Selection

    // Shows the car if the player owns it, making it the current car (saved). An unknown or locked id keeps the
    // current car, or falls back to the first owned car when there is none yet. True when the asked car is shown.
    public bool SelectCarById(int carId)
    {
        Resolve();
        PlayerCar car = m_model != null ? m_model.GetById<PlayerCar>(carId) : null;
        if (car != null && IsSelectable(car))
        {
            Select(car);
            return true;
        }

        if (carId >= 0)
            GameLog.Print(AlertLevel.Warning, "Garage", "car " + carId + " is not owned or unknown, not selected");
        if (selectedCarData == null || !IsSelectable(selectedCarData))
        {
            List<PlayerCar> owned = GetOwnedCars();
            if (owned.Count > 0)
                Select(owned[0]);
        }
        return false;
    }

    public void SelectNextCar()
    {
        SelectNeighbour(1);
    }

    public void SelectPrevCar()
    {
        SelectNeighbour(-1);
    }

    public bool IsSelected()
    {
        return selectedCarData != null;
    }

    public int? GetCarId()
    {
        return selectedCarData != null ? selectedCarData.id : (int?)null;
    }

    public DLCCode GetDLCCode()
    {
        return selectedCarData != null ? selectedCarData.dlcCode : DLCCode.NONE;
    }

    public GameGlobalFeature AsGameFeature()
    {
        return selectedCarData.AsGameFeature();
    }

    public CarLockedInfo GetCarLockedInfo()
    {
        Resolve();
        var info = new CarLockedInfo { currencyType = ECurrencyType.Coins, dlcCode = DLCCode.NONE };
        if (selectedCarData == null)
            return info;

        info.dlcCode = selectedCarData.dlcCode;
        info.cost = selectedCarData.cost;
        info.locked = m_prefs != null && m_prefs.locks.GetCarLockState(selectedCarData.id);
        return info;
    }

    // The cars the catalog offers (enabled ones, by class then catalog order).
    public List<PlayerCar> GetGarageCars()
    {
        Resolve();
        var cars = new List<PlayerCar>();
        if (m_model == null)
            return cars;

        foreach (PlayerCar car in m_model.QueryAll<PlayerCar>())
        {
            if (car.enabled && !car.forcedDisable)
                cars.Add(car);
        }
        cars.Sort((a, b) =>
        {
            int result = a.coinsFactor.CompareTo(b.coinsFactor);
            return result != 0 ? result : a.sort.CompareTo(b.sort);
        });
        return cars;
    }

    public List<PlayerCar> GetOwnedCars()
    {
        return GetGarageCars().FindAll(IsSelectable);
    }

    private bool IsSelectable(PlayerCar car)
    {
        return car != null && car.enabled && !car.forcedDisable && m_prefs != null && !m_prefs.locks.GetCarLockState(car.id);
    }

    private void SelectNeighbour(int step)
    {
        List<PlayerCar> owned = GetOwnedCars();
        if (owned.Count == 0)
            return;

        int index = selectedCarData != null ? owned.FindIndex(c => c.id == selectedCarData.id) : -1;
        index = index < 0 ? 0 : (index + step + owned.Count) % owned.Count;
        Select(owned[index]);
    }

    private void Select(PlayerCar car)
    {
        bool changed = selectedCarData == null || selectedCarData.id != car.id;
        selectedCarData = car;

        if (m_prefs.globals.lastCarId != car.id)
        {
            m_prefs.globals.lastCarId = car.id;
            m_prefs.globals.Save();
        }

        if (m_raceCar == null || m_raceCarId != car.id)
            m_shownLook = m_prefs.carSettings.GetVisualForCar(car.id).Copy();

        if (m_visible)
            ShowCar(car.id, m_prefs.carSettings.GetProfileIdForCar(car.id));

        if (changed)
            SelectedCarChangedEvent?.Invoke();
    }

    #endregion

    #region 3D car

    public RaceCar GetRaceCar()
    {
        return m_raceCar;
    }

    public bool IsCarViewCreated()
    {
        return m_raceCar != null && m_raceCar.isLoaded;
    }

    public void Set3DModelVisible(bool isVisible)
    {
        m_visible = isVisible;
        if (isVisible)
        {
            if (selectedCarData == null)
            {
                Resolve();
                SelectCarById(m_prefs != null ? m_prefs.globals.lastCarId : -1);
            }
            else
            {
                ShowCar(selectedCarData.id, m_raceCar != null && m_raceCarId == selectedCarData.id
                    ? m_raceCarProfileId
                    : m_prefs.carSettings.GetProfileIdForCar(selectedCarData.id));
            }
        }

        if (m_raceCar != null)
            m_raceCar.gameObject.SetActive(isVisible);
    }

    // Shows the car with that setup (a preview while the setups screen browses them).
    public void ApplyProfile(int profileId)
    {
        if (selectedCarData == null)
            return;
        ShowCar(selectedCarData.id, profileId);
    }

    public void ApplyDefaultProfile()
    {
        if (selectedCarData == null)
            return;
        ShowCar(selectedCarData.id, m_prefs.carSettings.GetProfileIdForCar(selectedCarData.id));
    }

    // Shows the parts of the look that `flags` names from `settings` (a preview; nothing is saved).
    public void ApplyCustomization(CarVisualManager.ApplyFlags flags, CarVisualManager.VisualSettings settings)
    {
        if (selectedCarData == null || settings == null)
            return;
        if (m_shownLook == null)
            m_shownLook = m_prefs.carSettings.GetVisualForCar(selectedCarData.id).Copy();
        CopyLook(flags, settings, m_shownLook);
        ShowSmokeColor();
    }

    // Back to the car's saved look.
    public void ApplyDefaultCustomization()
    {
        if (selectedCarData == null)
            return;
        m_shownLook = m_prefs.carSettings.GetVisualForCar(selectedCarData.id).Copy();
        ShowSmokeColor();
    }

    // The part of the look that the built car carries: its tyre smoke's colour (the rest is read from shownLook).
    private void ShowSmokeColor()
    {
        TyreSmoke smoke = m_raceCar != null ? m_raceCar.GetComponent<TyreSmoke>() : null;
        if (smoke != null)
            smoke.SetSmokeColor(m_shownLook.smokeColor ?? Color.white, TyreSmoke.ApplyColor);
    }

    private void ShowCar(int carId, int profileId)
    {
        if (m_raceCar != null && m_raceCarId == carId && m_raceCarProfileId == profileId)
        {
            m_raceCar.gameObject.SetActive(m_visible);
            return;
        }

        Resolve();
        if (m_carFactory == null)
        {
            GameLog.Print(AlertLevel.Error, "Garage", "no PlayerCarFactory, the car is not shown");
            return;
        }

        DestroyCar();
        m_raceCar = m_carFactory.CreateRaceCar(carId, profileId, m_shownLook);
        if (m_raceCar == null)
        {
            GameLog.Print(AlertLevel.Error, "Garage", "the car " + carId + " with setup " + profileId + " was not made");
            return;
        }
        // a car on show: its pedals (the body kit's blinking brake lights) do not drive it off its place
        m_raceCar.carX.enabled = false;

        m_raceCarId = carId;
        m_raceCarProfileId = profileId;
        m_loadedRaised = false;

        Transform carTransform = m_raceCar.transform;
        carTransform.SetParent(transform, false);
        carTransform.localPosition = Vector3.zero;
        carTransform.localRotation = Quaternion.identity;
        m_raceCar.gameObject.SetActive(m_visible);
    }

    private void DestroyCar()
    {
        if (m_raceCar != null)
        {
            m_raceCar.gameObject.SetActive(false);
            Destroy(m_raceCar.gameObject);
        }
        m_raceCar = null;
        m_raceCarId = -1;
        m_raceCarProfileId = -1;
    }

    // Copies the categories of the look that the flags name.
    private static void CopyLook(CarVisualManager.ApplyFlags flags, CarVisualManager.VisualSettings from, CarVisualManager.VisualSettings to)
    {
        if ((flags & (CarVisualManager.ApplyFlags.CarBodyMain | CarVisualManager.ApplyFlags.CarBodyFx | CarVisualManager.ApplyFlags.CarBodyAnimation)) != 0)
        {
            to.parts = new List<int>(from.parts ?? new List<int>());
            to.networkparts = from.Copy().networkparts;
        }
        if ((flags & (CarVisualManager.ApplyFlags.CarWheels | CarVisualManager.ApplyFlags.WheelCap)) != 0)
        {
            to.frontWheels = from.frontWheels;
            to.rearWheels = from.rearWheels;
            to.lockChangeWheels = from.lockChangeWheels;
            to.winterTires = from.winterTires;
        }
        if ((flags & CarVisualManager.ApplyFlags.KitWheels) != 0)
        {
            to.kitFrontWheels = from.kitFrontWheels;
            to.kitRearWheels = from.kitRearWheels;
            to.useKitWheels = from.useKitWheels;
        }
        if ((flags & CarVisualManager.ApplyFlags.BodyColor) != 0)
        {
            to.colorId = from.colorId;
            to.bodyColor = from.bodyColor;
            to.bodySpecularColor = from.bodySpecularColor;
            to.bodyDuoColor = from.bodyDuoColor;
            to.vinylPresetId = from.vinylPresetId;
            to.vinylLayers = from.Copy().vinylLayers;
        }
        if ((flags & CarVisualManager.ApplyFlags.GlassColor) != 0)
        {
            to.glassColorId = from.glassColorId;
            to.glassColor = from.glassColor;
        }
        if ((flags & CarVisualManager.ApplyFlags.WheelColor) != 0)
        {
            to.wheelRimColorFrontId = from.wheelRimColorFrontId;
            to.wheelRimColorRearId = from.wheelRimColorRearId;
            to.wheelRimFrontColor = from.wheelRimFrontColor;
            to.wheelRimRearColor = from.wheelRimRearColor;
            to.wheelRimFrontSpecColor = from.wheelRimFrontSpecColor;
            to.wheelRimRearSpecColor = from.wheelRimRearSpecColor;
            to.wheelRimFrontDuoColor = from.wheelRimFrontDuoColor;
            to.wheelRimRearDuoColor = from.wheelRimRearDuoColor;
            to.wheelSpokeColorFrontId = from.wheelSpokeColorFrontId;
            to.wheelSpokeColorRearId = from.wheelSpokeColorRearId;
            to.wheelSpokeFrontColor = from.wheelSpokeFrontColor;
            to.wheelSpokeRearColor = from.wheelSpokeRearColor;
            to.wheelSpokeFrontSpecColor = from.wheelSpokeFrontSpecColor;
            to.wheelSpokeRearSpecColor = from.wheelSpokeRearSpecColor;
            to.wheelSpokeFrontDuoColor = from.wheelSpokeFrontDuoColor;
            to.wheelSpokeRearDuoColor = from.wheelSpokeRearDuoColor;
        }
        if ((flags & CarVisualManager.ApplyFlags.SmokeColor) != 0)
        {
            to.smokeColorId = from.smokeColorId;
            to.smokeColor = from.smokeColor;
        }
    }

    #endregion

    private void Resolve()
    {
        if (m_prefs == null)
            m_prefs = DependencyInjector.Resolve<GamePrefs>();
        if (m_model == null)
            m_model = DependencyInjector.Resolve<BaseModel>();
        if (m_carFactory == null)
            m_carFactory = DependencyInjector.Resolve<PlayerCarFactory>();
    }
}

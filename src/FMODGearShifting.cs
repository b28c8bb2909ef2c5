/*
 * Plays a gear shift sound on each change of carX.gear, choosing the sequential or lever event by
 * whether the automatic gearbox is enabled in the input settings. For the local player with pad
 * sound support, pad variants are also created if their events exist. The pad variants play when
 * the padSound preference is on.
 */
using UnityEngine;

public class FMODGearShifting : FMODBaseScript
{
    private const string defaultManualGearEvent = "event:/GameEvents/Gearbox/Lever/Default";
    private const string defaultAutoGearEvent = "event:/GameEvents/Gearbox/Sequential/Default";

    private int m_gearPrev;
    private FMODEventNode m_gearManualNode;
    private FMODEventNode m_gearManualNodePad;
    private FMODEventNode m_gearAutoNode;
    private FMODEventNode m_gearAutoNodePad;
    protected GamePrefs m_prefs;

    protected override bool OnEnableHandler()
    {
        // Seeding with the current gear keeps the first update from playing a shift.
        m_gearPrev = raceCar.carX.gear;

        CreateNode(ref m_gearManualNode, defaultManualGearEvent, voidSoundEvent);
        CreateNode(ref m_gearAutoNode, defaultAutoGearEvent, voidSoundEvent);
        return base.OnEnableHandler();
    }

    private void Start()
    {
        m_prefs = DI.DependencyInjector.Resolve<GamePrefs>();

        if (raceCar.isLocalPlayer == false || SoundController.isPadSoundSupported == false)
            return;

        // CreateNodeIfExist gives null for a missing event, which UpdateSound checks before
        // playing.
        m_gearManualNodePad = CreateNodeIfExist("event:/GameEvents/Gearbox/Lever/DefaultPad");
        m_gearAutoNodePad = CreateNodeIfExist("event:/GameEvents/Gearbox/Sequential/DefaultPad");
    }

    protected override void UpdateSound(float dt)
    {
        base.UpdateSound(dt);
        int gear = raceCar.carX.gear;
        if (gear != m_gearPrev)
        {
            // Without resolved preferences, pad sounds stay off.
            bool query = m_prefs != null && m_prefs.globals.padSound;

            m_gearPrev = gear;
            if (GameInput.InputManager.settings.Params.automaticGearboxEnabled)
            {
                m_gearAutoNode.Start();

                if (query && m_gearAutoNodePad != null)
                    m_gearAutoNodePad.Start();
            }
            else
            {
                m_gearManualNode.Start();
                if (query && m_gearManualNodePad != null)
                    m_gearManualNodePad.Start();
            }
        }
    }
}
